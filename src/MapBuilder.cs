/*
 * Turns a generated map (GameData.Map) into scene objects and keeps them in step with the
 * simulation. Build creates one floor per map entry along the level axis; the last entry becomes a
 * finish line plus a final floor. It fills GameData.Floors, MovableSectors and
 * StartFloorMovableSectors, scales the axis and shows only the floors around index 0. During play,
 * UpdateView copies simulated sector angles and the destroyer height onto transforms, and
 * UpdateVisibleZone shows floors near the current one. Notify destroys sectors when the simulator
 * reports it, and CleanupLevel removes what Build created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class MapBuilder : MonoBehaviour, INoticeListener<SimulatorEvent>
{
	public float FloorYOffset = -0.3f;
	public float AdditionalAxisYScale = 4;

	public Floor FloorPrefab;
	public FinalFloor FinalFloorPrefab;
	public BonusFloorSattelite BonusFloorSattelite;
	public GameObject FinishLine;

	[Header("Sector prefabs")]
	public FloorSector BasicSectorPrefab;
	public FloorSector StoneSectorPrefab;
	public FloorSector StartFloorNoneSectorPrefab;
	public FloorSector BonusSectorPrefab;

	[Header("Other")]
	public Transform LevelAxis;
	public Transform FloorsContainer;
	public Transform LevelDestroyer;

	public int UpVisibleFloors = 2;
	public int DownVisibleFloors = 7;

	public Mesh[] SectorMeshes;
	public SectorTypeSattelite[] SectorTypeSattelites;

	/// <summary>
	/// Built in Awake from the inspector array; a SectorType listed twice makes Dictionary.Add
	/// throw.
	/// </summary>
	private Dictionary<FloorSectorType, SectorSattelite> _sectorTypeToSattelite;

	private GameData _gameData;
	private GameObject _finishLine;

	private void Awake()
	{
		_sectorTypeToSattelite = new Dictionary<FloorSectorType, SectorSattelite>();
		for (int i = 0; i < SectorTypeSattelites.Length; i++)
		{
			_sectorTypeToSattelite.Add(SectorTypeSattelites[i].SectorType, SectorTypeSattelites[i].Sattelite);
		}
	}

	public void Build(GameData gameData, float floorHeight)
	{
		_gameData = gameData;

		var mapData = _gameData.Map;
		// The lists are replaced on each Build, so they hold only this level's sectors; old floor
		// objects are removed by CleanupLevel.
		_gameData.Floors = new Floor[mapData.Length];
		_gameData.MovableSectors = new List<FloorSector>();
		_gameData.StartFloorMovableSectors = new List<FloorSector>();
		int floorsAmount = mapData.Length;
		for (int idx = 0; idx < floorsAmount; idx++)
		{
			Floor floor;
			bool isStartFloor = idx == 0;
			// Index 0 is checked first, so in a one-entry map that entry becomes the start floor
			// and no finish is built.
			if (isStartFloor)
			{
				floor = BuildStartFloor(mapData[idx], idx, floorHeight);
			}
			else if (idx == floorsAmount - 1)
			{
				// The last map entry's data is not read; the final floor comes entirely from the
				// prefab.
				floor = BuildFinalFloor(idx, floorHeight);
			}
			else
			{
				floor = BuildFloor(mapData[idx], idx, floorHeight);
			}

			_gameData.Floors[idx] = floor;
			AddFloorNumber(floor, idx, floorsAmount);
		}

		SetupAxisScale(mapData.Length, floorHeight);

		UpdateVisibleZone(0);
	}

	/// <summary>
	/// Builds the start floor as a normal floor, then adds an extra start-floor sector for each
	/// None sector in the template. Each extra sector's index is i plus SectorsOffset, and it is
	/// listed in StartFloorMovableSectors for OnGameStart to rotate.
	/// </summary>
	private Floor BuildStartFloor(FloorData floorData, int floorIndex, float floorHeight)
	{
		var floor = BuildFloor(floorData, floorIndex, floorHeight);
		for (int i = 0; i < floorData.Template.SectorTemplates.Length; i++)
		{
			var sectorTemplate = floorData.Template.SectorTemplates[i];
			if (sectorTemplate.Type == FloorSectorType.None)
			{
				var sectorData = new SectorData(sectorTemplate, i + floorData.SectorsOffset, false, false);
				var sector = BuildSector(sectorData, StartFloorNoneSectorPrefab, i, floor);
				_gameData.StartFloorMovableSectors.Add(sector);
			}
		}

		return floor;
	}

	public Floor BuildFloor(FloorData floorData, int floorIndex, float floorHeight)
	{
		var floorPos = GetFloorPos(floorIndex, floorHeight);
		var floor = Instantiate(FloorPrefab, floorPos, Quaternion.identity, FloorsContainer);
		floor.name = $"Floor_{floorIndex}";

		var sectors = floorData.Sectors;
		for (int i = 0; i < sectors.Length; i++)
		{
			BuildSector(sectors[i], i, floor);
		}

		// Any Stone sector on a floor marks it as a bonus floor, which gets a BonusFloorSattelite
		// child.
		if (IsBonusFloor(floorData))
		{
			var sattelite = Instantiate(BonusFloorSattelite, floor.transform);
			floor.AddSattelite(sattelite);
		}

		return floor;
	}

	private bool IsBonusFloor(FloorData floorData)
	{
		foreach (var sectorData in floorData.Sectors)
		{
			if (sectorData.Type == FloorSectorType.Stone)
			{
				return true;
			}
		}

		return false;
	}

	public FinalFloor BuildFinalFloor(int floorIndex, float floorHeight)
	{
		var finishLinePos = GetFloorPos(floorIndex, floorHeight);
		var finishLine = Instantiate(FinishLine, finishLinePos, Quaternion.identity, FloorsContainer);
		finishLine.name = "FinishLine";
		_finishLine = finishLine;

		// Places the final floor five floor heights past the finish line. For example, index 20,
		// height 2 and the default -0.3 offset put the finish line at y 39.7 and the final floor
		// at y 49.7.
		var sectorPos = GetFloorPos(floorIndex + 5, floorHeight);
		var finalFloor = Instantiate(FinalFloorPrefab, sectorPos, Quaternion.identity, FloorsContainer);
		finalFloor.name = "FinalFloor";

		return finalFloor;
	}

	private void AddFloorNumber(Floor floor, int floorIndex, int totalFloors)
	{
		// Numbers count down toward the finish; only multiples of 10 and numbers 1 to 9 are shown.
		// With 30 floors, index 0 gets 29 and is hidden, index 9 gets 20 and is shown, indexes 20
		// to 28 show 9 to 1, and the last floor gets 0 and is hidden.
		var floorNumber = totalFloors - floorIndex - 1;
		if (floorNumber > 0)
		{
			if (floorNumber % 10 == 0 || floorNumber < 10)
			{
				floor.ShowFloorNumber(floorNumber);
			}
		}
	}

	private void BuildSector(SectorData sectorData, int sectorIndex, Floor floor)
	{
		var sectorPrefab = GetSectorPrefab(sectorData.Type);
		BuildSector(sectorData, sectorPrefab, sectorIndex, floor);
	}

	private FloorSector BuildSector(SectorData sectorData, FloorSector sectorPrefab, int sectorIndex, Floor floor)
	{
		var sectorRotation = GetSectorRotation(sectorData.Angle);

		// Every sector spawns at the floor's centre; only its rotation and mesh set where it
		// appears around the axis.
		var sector = Instantiate(sectorPrefab, floor.transform.position, sectorRotation, floor.transform);
		sector.name = "Sector" + sectorIndex;
		sector.SectorData = sectorData;
		
		// Side walls are shown only on edges that have no neighbouring sector.
		sector.LeftSide.gameObject.SetActive(!sectorData.HaveLeftNeighbour);
		sector.RightSide.gameObject.SetActive(!sectorData.HaveRightNeighbour);

		BuildTypedSectorComponents(sector, sectorIndex);

		AddSectorSattelite(sector);

		floor.Sectors.Add(sector);

		// Any nonzero template rotation makes a sector movable; only movable sectors are listed
		// for UpdateView to rotate, and the rest are marked static.
		bool isMovableSector = Math.Abs(sectorData.SectorTemplate.RotationAngle) > 0;
		if (isMovableSector)
		{
			_gameData.MovableSectors.Add(sector);
		}

		sector.SetStatic(!isMovableSector);
		
		return sector;
	}

	private void BuildTypedSectorComponents(FloorSector sector, int sectorIndex)
	{
		switch (sector.SectorData.Type)
		{
			case FloorSectorType.Neutrall:
			case FloorSectorType.Destroyable:
			case FloorSectorType.Glue:
			case FloorSectorType.Portal:
			case FloorSectorType.Finish:
				// The cast requires the basic prefab to be a BasicFloorSector. The mesh is picked
				// by sector index, so SectorMeshes needs at least as many entries as a floor has
				// sectors.
				var basicSector = (BasicFloorSector) sector;
				basicSector.Floor.mesh = SectorMeshes[sectorIndex];
				break;
			case FloorSectorType.Stone:
				// The cast requires StoneSectorPrefab to be a StoneFloorSector.
				var stoneSector = (StoneFloorSector) sector;
				stoneSector.Mask.SetActive(true);
				break;
			case FloorSectorType.None:
			case FloorSectorType.Bonus:
				break;
			default:
				// Unlisted types throw, so a new sector type needs a case here and possibly in
				// GetSectorPrefab.
				throw new ArgumentOutOfRangeException();
		}
	}

	private FloorSector GetSectorPrefab(FloorSectorType sectorType)
	{
		switch(sectorType)
		{
			case FloorSectorType.Stone:
				return StoneSectorPrefab;
			case FloorSectorType.Bonus:
				return BonusSectorPrefab;
		}

		// Every type except Stone and Bonus uses the basic prefab.
		return BasicSectorPrefab;
	}

	private void AddSectorSattelite(FloorSector sector)
	{
		if (_sectorTypeToSattelite.ContainsKey(sector.SectorData.Type))
		{
			var sattelite = Instantiate(_sectorTypeToSattelite[sector.SectorData.Type], sector.transform);
			sector.AddSattelite(sattelite);
		}
	}

	public void SetupAxisScale(int floorsAmount, float floorHeight)
	{
		// For example, floorHeight 2 with 50 floors and the default extra scale of 4 gives
		// -2*50/2+4 = -46. The texture's V scale is set to the same value so the texture tiles
		// along the axis.
		var axisScaleY = -floorHeight * floorsAmount / 2 + AdditionalAxisYScale;
		LevelAxis.parent.localScale = new Vector3(LevelAxis.parent.localScale.x, axisScaleY, LevelAxis.parent.localScale.z);

		Material axisMaterial = LevelAxis.GetComponent<Renderer>().material;
		if (axisMaterial.HasProperty("_MainTex"))
		{
			axisMaterial.SetTextureScale("_MainTex", new Vector2(axisMaterial.GetTextureScale("_MainTex").x, axisScaleY));
		}
	}

	private Quaternion GetSectorRotation(float sectorAngle)
	{
		// Adds a fixed 180 degrees to the sector angle, so an angle of 90 becomes a yaw of 270.
		return Quaternion.Euler(0, sectorAngle + 180, 0);
	}

	private Vector3 GetFloorPos(int floorIndex, float floorHeight)
	{
		// For example, index 3 with height 2 gives y = 6 - 0.3 = 5.7.
		return new Vector3(LevelAxis.position.x, floorIndex * floorHeight + FloorYOffset, LevelAxis.position.z);
	}

	public void UpdateView()
	{
		for (int idx = 0; idx < _gameData.MovableSectors.Count; idx++)
		{
			// Destroyed sectors keep their last rotation.
			if (!_gameData.MovableSectors[idx].SectorDestroyed)
			{
				_gameData.MovableSectors[idx].transform.rotation = GetSectorRotation(_gameData.MovableSectors[idx].SectorData.Angle);
			}
		}

		// Only Y follows the simulator; X and Z are set to 0.
		LevelDestroyer.position = new Vector3(0, _gameData.SimulatorData.DestroyerPos, 0);
	}

	public void UpdateVisibleZone(int currentFloor)
	{
		for (int i = 0; i < _gameData.Floors.Length; i++)
		{
			// With the defaults 2 and 7, current floor 10 shows floors 8 through 16.
			bool active = i >= currentFloor - UpVisibleFloors && i < currentFloor + DownVisibleFloors;

			_gameData.Floors[i].gameObject.SetActive(active);
		}
	}

	public void Notify(SimulatorEvent type, EventData data)
	{
		switch (type)
		{
			case SimulatorEvent.SectorsDestroyed:
				var floorIdx = data.Get<int>(EventKey.Floor);
				var startIdx = data.Get<int>(EventKey.DestroyedSectorStart);
				var destroyCount = data.Get<int>(EventKey.DestroyedSectorCount);

				var floor = _gameData.Floors[floorIdx];
				var sectors = floor.Sectors;
				for (int i = 0; i < destroyCount; i++)
				{
					// Indexes wrap around the floor, so start 6 and count 3 on an 8-sector floor
					// destroy sectors 6, 7 and 0.
					int sectorId = (i + startIdx) % sectors.Count;
					DestroySector(sectors[sectorId]);
				}
				break;
		}
	}

	private void DestroySector(FloorSector floorSector)
	{
		floorSector.OnSectorDestroyed();
	}

	public void CleanupLevel()
	{
		// Returns early when nothing has been built yet.
		if(_gameData == null || _gameData.Floors == null)
		{
			return;
		}

		foreach (var floor in _gameData.Floors)
		{
			// Unity's bool conversion skips floors that were already destroyed.
			if(floor)
			{
				Destroy(floor.gameObject);
			}
		}

		if (_finishLine)
		{
			Destroy(_finishLine);
		}
	}

	public void OnGameStart()
	{
		LevelDestroyer.gameObject.SetActive(true);

		var sectorsAmount = _gameData.StartFloorMovableSectors.Count;
		// Each extra start-floor sector turns once by its template angle over RotationTime with
		// cubic easing. The tween writes only SectorData.Angle, so the transform changes only for
		// sectors that UpdateView rotates.
		for (int idx = 0; idx < sectorsAmount; idx++)
		{
			var sector = _gameData.StartFloorMovableSectors[idx];
			var addAngle = sector.SectorData.SectorTemplate.RotationAngle;
			var time = sector.SectorData.SectorTemplate.RotationTime;
			var from = sector.SectorData.Angle;
			var to = from + addAngle;
			LeanTween.value(from, to, time).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float angle) =>
			{
				sector.SectorData.Angle = angle;
			});
		}
	}

	public void OnGameStop()
	{
		LevelDestroyer.gameObject.SetActive(false);
	}

	/// <summary>
	/// Every StoneView on the given floor's sectors flies to the ultimate button over flyTime and
	/// is then destroyed.
	/// </summary>
	public void OnUltimateGet(int floorIdx, Transform ultimateButtonPos, float flyTime)
	{
		var floor = _gameData.Floors[floorIdx];
		foreach (var sector in floor.Sectors)
		{
			var stones = sector.GetTypeSattelites(typeof(StoneView));
			foreach (var sattelite in stones)
			{
				var stoneView = (StoneView) sattelite;
				stoneView.MoveToAndDestroy(ultimateButtonPos, flyTime);
			}
		}
	}
}
