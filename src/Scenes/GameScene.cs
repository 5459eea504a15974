/*
 * What the Game scene file would hold: the GameSceneController with its parts (input, ultimate,
 * Photon, map generator and builder with their prefabs, camera, particle attractor), the three
 * mode controllers with their map templates, the connection and progress screens, and the
 * loading, reward and no-internet screens.
 */
using System.Linq;
using EZCameraShake;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static class GameScene
{
    /// <summary>
    /// The one-letter constants stand for FloorSectorType values (O is None, N is Neutrall, D is
    /// Destroyable, G is Glue, P is Portal, S is Stone, B is Bonus), so each floor layout below
    /// reads as one row of sectors. Every layout in this file lists 16 of them, the same count as
    /// the SectorMeshes array built in BuildMapBuilder.
    /// </summary>
    private const FloorSectorType O = FloorSectorType.None;
    private const FloorSectorType N = FloorSectorType.Neutrall;
    private const FloorSectorType D = FloorSectorType.Destroyable;
    private const FloorSectorType G = FloorSectorType.Glue;
    private const FloorSectorType P = FloorSectorType.Portal;
    private const FloorSectorType S = FloorSectorType.Stone;
    private const FloorSectorType B = FloorSectorType.Bonus;

    /// <summary>
    /// Order matters here: the controller and its MapAxis come first because the camera takes
    /// MapAxis as its LevelAxis, the ProgressScreen must exist before the ultimate button is
    /// parented to its GameplayPanel, and PhotonController and ProgressScreen must be set on the
    /// controller before Mode reads them from it.
    /// </summary>
    public static void Build()
    {
        var controller = Add<GameSceneController>("GameSceneController");
        controller.AnimationEaseType = LeanTweenType.linear;
        controller.BgFinish = Add<SpriteRenderer>("BgFinish");
        // The finish background starts fully transparent.
        controller.BgFinish.color = Color.clear;
        controller.MapAxis = Node("MapAxis").transform;

        var camera = Add<Camera>("MainCamera");
        camera.gameObject.AddComponent<CameraShaker>();
        var cameraController = camera.gameObject.AddComponent<MainCameraController>();
        cameraController.Camera = camera;
        cameraController.LevelAxis = controller.MapAxis;
        cameraController.DistanceToLevelAxis = 5;
        controller.MainCameraController = cameraController;

        controller.InputController = Add<InputController>("InputController");
        controller.InputController.SceneController = controller;

        var photon = Add<PhotonController>("Photon");
        photon.GameSceneController = controller;
        var rpc = Add<PhotonRPCController>("PhotonRPC");
        // The RPC controller's GameObject gets a PhotonView, the component Photon routes RPC calls
        // through.
        rpc.gameObject.AddComponent<PhotonView>();
        rpc.GameSceneController = controller;
        rpc.PlayerPrefab = Content.Ball(Engine.Prefab("Ball"));
        photon.PhotonRpcController = rpc;
        controller.PhotonController = photon;

        var generator = Add<MapGenerator>("MapGenerator");
        // Start and lobby floors come from two separate StartFloor calls that have the same
        // layout.
        generator.StartFloor = StartFloor();
        generator.LobbyFloor = StartFloor();
        generator.StoneFloor = Floor("StoneFloor", S, S, S, S, N, N, N, O, D, D, D, D, N, N, O, N);
        // The finish floor has no one-letter constant, so its 16 Finish sectors are made with
        // Enumerable.Repeat instead.
        generator.FinishFloor = Floor("FinishFloor", Enumerable.Repeat(FloorSectorType.Finish, 16).ToArray());
        controller.MapGenerator = generator;
        controller.MapBuilder = BuildMapBuilder(controller.MapAxis);

        var canvas = Add<Canvas>("Canvas").transform;
        // Loading, no-internet, force-update and reward screens come from the same builder the
        // main menu uses, so both scenes get them wired in the same way.
        MainScreenScene.BuildCommonScreens(controller, canvas);
        // Here the inventory shows only coins. The main menu also adds a box-points view. The
        // child names match those that MainScreenScene.CurrencyView would derive from "CoinsView".
        var inventory = Add<InventoryViewController>("Inventory", canvas);
        var coins = Add<CurrencyView>("CoinsView", inventory.transform);
        coins.CurrencyType = CurrencyType.Coins;
        coins.Icon = Image("CoinsViewIcon", coins.transform);
        coins.Amount = Label("CoinsViewAmount", coins.transform);
        inventory.CurrencyViews = new[] {coins};

        controller.ProgressScreen = BuildProgressScreen(canvas, controller);
        var ultimate = Add<UltimateController>("UltimateController");
        // The button is parented under GameplayPanel, which is why BuildProgressScreen runs first.
        // A click calls Activate on the ultimate controller.
        ultimate.UltimateButton = Button("UltimateButton", controller.ProgressScreen.GameplayPanel.transform, ultimate.Activate);
        ultimate.UltimateButtonAnimator = ultimate.UltimateButton.gameObject.AddComponent<Animator>();
        controller.UltimateController = ultimate;

        var attractor = Add<ParticleAttractor>("ParticleAttractor");
        attractor.ParticleAnchor = new GameObject("ParticleAnchor", canvas, true).transform as RectTransform;
        // The CanvasScaler is added to the canvas object itself and also handed to the attractor.
        attractor.CanvasScaler = canvas.gameObject.AddComponent<CanvasScaler>();
        controller.ParticleAttractor = attractor;

        var connection = BuildConnectionScreen(canvas, controller);
        // Both zones have RandomizeFloor set to true. easy holds the gap, breakable and coin
        // floors, and hard holds the sticky, portal and moving floors. Competition lists hard
        // before easy.
        var easy = Zone(true, Floor("Gaps", N, N, N, O, N, N, N, N, N, N, N, O, N, N, N, N),
            Floor("Breakable", D, D, D, D, N, D, D, D, D, D, D, D, N, D, D, D),
            Floor("Coins", B, B, N, N, N, O, N, N, B, B, N, N, N, O, N, N));
        var hard = Zone(true, Floor("Sticky", G, G, N, N, G, G, O, N, G, G, N, N, G, G, O, N),
            Floor("Portals", P, N, N, N, P, N, N, O, P, N, N, N, P, N, N, O),
            Moving(Floor("Moving", N, N, N, N, N, N, O, O, N, N, N, N, N, N, O, O), 2, 6, 10));
        // Floor counts 20, 30 and 40 are two, three and four times the zone size of 10. Each
        // mode's name is given in two parts, and Training's second part is empty.
        controller.GameModeControllers = new AbstractGameModeController[]
        {
            Mode<TrainingController>(GameMode.Training, "TRAINING", "", Map(20, 10, easy, hard), controller, connection),
            Mode<QuickGameController>(GameMode.QuickPlay, "QUICK", "PLAY", Map(30, 10, easy, hard), controller, connection),
            Mode<CompetitionController>(GameMode.Competition, "COMPE", "TITION", Map(40, 10, hard, easy), controller, connection),
        };
    }

    /// <summary>
    /// Builds one SectorTemplate per argument, in argument order, so the array length always equals
    /// the number of types passed. Only Type is set here; StartFloor and Moving set rotation
    /// afterwards.
    /// </summary>
    private static FloorTemplate Floor(string name, params FloorSectorType[] types)
    {
        var floor = Asset<FloorTemplate>(name);
        floor.SectorTemplates = types.Select(t => new SectorTemplate {Type = t}).ToArray();
        return floor;
    }

    /// <summary>
    /// Gaps at the four ball slots, each closed by a door that turns away when the race starts.
    /// </summary>
    private static FloorTemplate StartFloor()
    {
        // The O sectors sit at indexes 0, 4, 8 and 12, one for each of four ball slots.
        // RandomizeAngle is off so the layout keeps this placement.
        var floor = Floor("StartFloor", O, N, N, N, O, N, N, N, O, N, N, N, O, N, N, N);
        floor.RandomizeAngle = false;
        foreach (var door in floor.SectorTemplates.Where(s => s.Type == O))
        {
            // 22.5 is 360 divided by the 16 sectors. Only the four O sectors picked by the Where
            // filter get this angle and the 0.5 time.
            door.RotationAngle = 22.5f;
            door.RotationTime = 0.5f;
        }

        return floor;
    }

    /// <summary>
    /// Changes the given floor in place and returns that same instance, so it can wrap a Floor call
    /// inline. Every index must be below the sector count (16 here), or the array access throws.
    /// </summary>
    private static FloorTemplate Moving(FloorTemplate floor, params int[] sectors)
    {
        foreach (var index in sectors)
        {
            // 45 is twice the 22.5 used for the start doors, with a slower 1.5 time.
            floor.SectorTemplates[index].RotationAngle = 45;
            floor.SectorTemplates[index].RotationTime = 1.5f;
        }

        return floor;
    }

    private static MapZoneTemplate Zone(bool randomize, params FloorTemplate[] floors)
    {
        var zone = Asset<MapZoneTemplate>("Zone");
        zone.FloorTemplates = floors;
        zone.RandomizeFloor = randomize;
        return zone;
    }

    private static MapTemplate Map(int floors, int zoneSize, params MapZoneTemplate[] zones)
    {
        var map = Asset<MapTemplate>("Map");
        map.FloorsAmount = floors;
        map.FloorsZoneSize = zoneSize;
        map.Zones = zones;
        return map;
    }

    /// <summary>
    /// The object name comes from the enum's ToString, so GameMode.Training gives
    /// "TrainingController". PlayerAmount 4 matches the four start gaps, four ResultPositions, four
    /// result PositionViews and four waiting-player icons built in this file, so a new count needs
    /// all of them changed together.
    /// </summary>
    private static AbstractGameModeController Mode<T>(GameMode mode, string name1, string name2, MapTemplate map,
        GameSceneController controller, ConnectionScreen connection) where T : AbstractGameModeController
    {
        var modeController = Add<T>(mode + "Controller");
        modeController.GameMode = mode;
        modeController.PlayerAmount = 4;
        modeController.NamePart1 = name1;
        modeController.NamePart2 = name2;
        modeController.MapTemplate = map;
        modeController.BotRarity = PlayerSkinRarity.Common;
        modeController.PhotonController = controller.PhotonController;
        modeController.GameSceneController = controller;
        modeController.ConnectionScreen = connection;
        modeController.ProgressScreen = controller.ProgressScreen;
        return modeController;
    }

    private static MapBuilder BuildMapBuilder(Transform mapAxis)
    {
        var builder = Add<MapBuilder>("MapBuilder");
        var axisHolder = Node("AxisHolder").transform;
        builder.LevelAxis = Add<MeshRenderer>("LevelAxis", axisHolder).transform;
        builder.LevelAxis.GetComponent<MeshRenderer>().sharedMaterial = Material("axis", Color.white);
        builder.FloorsContainer = Node("Floors").transform;
        builder.LevelDestroyer = Node("LevelDestroyer", null, false).transform;

        // Floor and FinalFloor each get a one-element FloorNumberTexts array holding a TextMeshPro
        // placed under its own label node.
        var floor = Engine.Prefab("Floor").AddComponent<Floor>();
        floor.FloorNumberTexts = new[] {FloorNumber(floor.transform)};
        builder.FloorPrefab = floor;

        var final = Engine.Prefab("FinalFloor").AddComponent<FinalFloor>();
        final.FloorNumberTexts = new[] {FloorNumber(final.transform)};
        final.ResultPositions = new Transform[4];
        for (var i = 0; i < 4; i++)
        {
            final.ResultPositions[i] = Node("ResultPosition" + i, final.transform).transform;
            // The four places sit at 0, 30, 60 and 90 degrees. For example, i = 0 gives
            // AngleToDirection(0) scaled by 0.6 and lifted 0.3 on y, while i = 2 gives
            // AngleToDirection(60) scaled by 1.3 with no lift.
            final.ResultPositions[i].localPosition = GameSceneController.AngleToDirection(i * 30f) * (i == 0 ? 0.6f : 1.3f) + new Vector3(0, i == 0 ? 0.3f : 0, 0);
        }

        builder.FinalFloorPrefab = final;

        var bonusFloor = Engine.Prefab("BonusFloorSattelite").AddComponent<BonusFloorSattelite>();
        bonusFloor.Particles = bonusFloor.gameObject.AddComponent<ParticleSystem>();
        bonusFloor.gameObject.AddComponent<ParticleSystemRenderer>();
        builder.BonusFloorSattelite = bonusFloor;
        builder.FinishLine = Engine.Prefab("FinishLine");

        builder.BasicSectorPrefab = BasicSector();
        builder.StoneSectorPrefab = Sector<StoneFloorSector>("StoneSector");
        ((StoneFloorSector) builder.StoneSectorPrefab).Mask = Node("Mask", builder.StoneSectorPrefab.transform, false);
        builder.StartFloorNoneSectorPrefab = Sector<FloorSector>("StartDoor");
        builder.BonusSectorPrefab = Sector<BonusFloorSector>("BonusSector");

        // Meshes are looked up by name, from sector_0 to sector_15.
        builder.SectorMeshes = Enumerable.Range(0, 16).Select(i => Mesh("sector_" + i)).ToArray();
        var bonus = Engine.Prefab("BonusChest").AddComponent<BonusSattelite>();
        bonus.Bonus = Node("Chest", bonus.transform);
        bonus.FX = Node("ChestFx", bonus.transform, false);
        // Only the Stone, Portal and Bonus sector types get a satellite entry. The bonus chest has
        // its Chest and ChestFx nodes attached before it is added.
        builder.SectorTypeSattelites = new[]
        {
            new SectorTypeSattelite {SectorType = FloorSectorType.Stone, Sattelite = Engine.Prefab("Stone").AddComponent<StoneView>()},
            new SectorTypeSattelite {SectorType = FloorSectorType.Portal, Sattelite = Engine.Prefab("PortalView").AddComponent<PortalView>()},
            new SectorTypeSattelite {SectorType = FloorSectorType.Bonus, Sattelite = bonus},
        };
        return builder;
    }

    private static TMPro.TMP_Text FloorNumber(Transform floor)
    {
        var label = Node("FloorNumberLabel", floor, false);
        return Add<TMPro.TextMeshPro>("FloorNumber", label.transform);
    }

    /// <summary>
    /// Every sector prefab gets LeftSide, RightSide and Body children. BasicSector relies on Body
    /// existing, because it places the SectorFloor mesh filter under it.
    /// </summary>
    private static T Sector<T>(string name) where T : FloorSector
    {
        var sector = Engine.Prefab(name).AddComponent<T>();
        sector.LeftSide = Node("LeftSide", sector.transform).transform;
        sector.RightSide = Node("RightSide", sector.transform).transform;
        sector.Body = Node("Body", sector.transform).transform;
        return sector;
    }

    private static FloorSector BasicSector()
    {
        var sector = Sector<BasicFloorSector>("BasicSector");
        sector.Skirt = Node("Skirt", sector.transform);
        sector.Frame = Node("Frame", sector.transform);
        sector.Floor = Add<MeshFilter>("SectorFloor", sector.Body);
        sector.DestroyedFx = Node("DestroyedFx", sector.transform, false);
        sector.Broken = Node("Broken", sector.transform, false);
        return sector;
    }

    private static ProgressScreen BuildProgressScreen(Transform canvas, GameSceneController controller)
    {
        var screen = Add<ProgressScreen>("ProgressScreen", canvas, false);
        screen.GameSceneController = controller;
        screen.GameplayPanel = Node("GameplayPanel", screen.transform);
        // UltimateButtonWorldPos is created with no parent, so it is not under the progress
        // screen.
        screen.UltimateButtonWorldPos = Node("UltimateButtonWorldPos").transform;

        var bar = Add<GameProgressBar>("ProgressBar", screen.transform);
        bar.Top = Node("ProgressTop", bar.transform).transform;
        bar.Bottom = Node("ProgressBottom", bar.transform).transform;
        // Only the bottom marker is moved, 500 along x. The top marker keeps its default local
        // position.
        bar.Bottom.localPosition = new Vector3(500, 0, 0);
        bar.Container = Node("ProgressIcons", bar.transform).transform;
        bar.LocalPlayerProgressIconPrefab = ProgressIcon("MyProgressIcon");
        bar.OtherPlayerProgressIconPrefab = ProgressIcon("ProgressIcon");
        screen.GameProgressBar = bar;

        var results = Add<GameResultsPanel>("ResultsPanel", screen.transform, false);
        results.MyPlayerFont = Font("bold");
        results.OtherPlayerFont = Font("regular");
        results.MyPlayerFontColor = Color.yellow;
        results.OtherPlayerFontColor = Color.white;
        results.PositionViews = new ResultPositionView[4];
        for (var i = 0; i < 4; i++)
        {
            var view = Add<ResultPositionView>("Place" + (i + 1), results.transform, false);
            // Position is zero-based while the object names start at 1: view 0 is "Place1" and
            // holds "Place1Name" and "Place1Time".
            view.Position = i;
            view.NicknameText = Label("Place" + (i + 1) + "Name", view.transform);
            view.ResultText = Label("Place" + (i + 1) + "Time", view.transform);
            results.PositionViews[i] = view;
        }

        // The continue button's reference is not kept. Its click goes straight to the controller's
        // OnFinishGame.
        Button("ContinueButton", results.transform, controller.OnFinishGame);
        screen.ResultsPanel = results;
        return screen;
    }

    private static PlayerProgressIcon ProgressIcon(string name)
    {
        var icon = Engine.Prefab(name).AddComponent<PlayerProgressIcon>();
        // The icon Image sits on the prefab root, and the place text is a child named after the
        // prefab with "Place" appended.
        icon.Icon = icon.gameObject.AddComponent<Image>();
        icon.PositionText = Add<Text>(name + "Place", icon.transform);
        return icon;
    }

    private static ConnectionScreen BuildConnectionScreen(Transform canvas, GameSceneController controller)
    {
        var screen = Add<ConnectionScreen>("ConnectionScreen", canvas, false);
        screen.ConnectionScreenAnimator = screen.gameObject.AddComponent<Animator>();
        // Each Animator's ClipEvents map ties a clip event name to an action. A "Hide" event
        // deactivates the object it belongs to, and for the timer "Count" calls OnChangeNumber.
        screen.ConnectionScreenAnimator.ClipEvents["Hide"] = () => screen.gameObject.SetActive(false);

        var modeName = Node("GameModeName", screen.transform);
        screen.GameModeNameAnimator = modeName.AddComponent<Animator>();
        screen.GameModeNameAnimator.ClipEvents["Hide"] = () => modeName.SetActive(false);
        screen.GameModeNameTop = TextSetter("GameModeNameTop", modeName.transform);
        screen.GameModeNameBottom = TextSetter("GameModeNameBottom", modeName.transform);

        var waiting = Add<ConnectionScreenWaitingPlayers>("WaitingPlayers", screen.transform);
        // Four waiting-player labels with the text "player" are made, and only their GameObjects
        // are kept as fillers.
        waiting.PlayerIconFillers = Enumerable.Range(0, 4).Select(i => Label("WaitingPlayer" + i, waiting.transform, "player", false).gameObject).ToArray();
        screen.WaitingPlayers = waiting;

        var timer = Add<ConnectionScreenTimerCounter>("Timer", screen.transform);
        timer.TimerText = TextSetter("TimerText", timer.transform);
        timer.Animator = timer.gameObject.AddComponent<Animator>();
        timer.Animator.ClipEvents["Count"] = timer.OnChangeNumber;
        timer.Animator.ClipEvents["Hide"] = () => timer.gameObject.SetActive(false);
        screen.Timer = timer;

        // Cancelling calls CancelGameMode on the scene controller, not on any screen.
        screen.CancelButton = Button("CancelButton", screen.transform, controller.CancelGameMode);
        return screen;
    }

    private static TextSetter TextSetter(string name, Transform parent)
    {
        var setter = Add<TextSetter>(name, parent);
        // The setter wraps a Text component added to its own GameObject, passed through Texts.
        setter.Texts = Texts(setter.gameObject.AddComponent<Text>());
        return setter;
    }
}
