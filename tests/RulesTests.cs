/*
 * Unit-tests map and rule types straight from Maps templates, without the headless player. The
 * tests cover FloorData neighbour flags and angle collisions, MapGenerator zone order and seed
 * repeatability, and GameData finish order. They also cover room-slot choice in ConfigManager and
 * ultimate durations that LevelManager parses from JSON.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using static Maps;

public class FloorDataTests
{
    [Fact]
    public void NeighboursSkipGapsAndMovableSectorsAndWrapAroundTheFloor()
    {
        // The gap at template index 2 drops out, leaving 15 sectors. Sectors 0 and 1 are templates
        // 0 and 1, and sectors 2 to 14 are templates 3 to 15, so the rotating template 5 is sector
        // 4.
        var template = Floor(N, N, O, N, N, N, N, N, N, N, N, N, N, N, N, N);
        template.SectorTemplates[5].RotationAngle = 45;
        template.SectorTemplates[5].RotationTime = 1;
        // Offset 3 puts the first sector at 3 × 22.5 = 67.5 degrees.
        var floor = new FloorData(template, 3);

        Assert.Equal(15, floor.Sectors.Length);
        Assert.True(floor.HasHoles);
        var first = floor.Sectors[0];
        Assert.Equal(3 * 22.5f, first.Angle);
        // Left points to the next index and right to the previous one. Sector 0 wraps to sector 14
        // on its right. Sectors beside the gap or the rotating sector 4 lose that neighbour, and
        // sector 4 loses both.
        Assert.True(first.HaveLeftNeighbour);
        Assert.True(first.HaveRightNeighbour);
        Assert.False(floor.Sectors[1].HaveLeftNeighbour);
        Assert.False(floor.Sectors[2].HaveRightNeighbour);
        Assert.False(floor.Sectors[3].HaveLeftNeighbour);
        Assert.False(floor.Sectors[4].HaveLeftNeighbour);
        Assert.False(floor.Sectors[4].HaveRightNeighbour);
        Assert.False(floor.Sectors[5].HaveRightNeighbour);
    }

    [Fact]
    public void CollisionFindsTheSectorUnderTheAngleUnlessItIsDestroyedOrAGap()
    {
        // Sector 0 covers 0 to 22.5 degrees and 30 falls in the gap. Template 2 is sector 1 and
        // covers 45 onward, until it is destroyed.
        var floor = new FloorData(Floor(N, O, N, N, N, N, N, N, N, N, N, N, N, N, N, N));
        Assert.Equal(0, floor.GetCollision(0));
        Assert.Equal(-1, floor.GetCollision(30));
        Assert.Equal(1, floor.GetCollision(45));
        floor.Sectors[1].State = SectorState.Destroyed;
        Assert.Equal(-1, floor.GetCollision(50));
        // At 350 degrees, sector 0 spans 350 to 12.5 across zero, so 5 degrees hits it.
        floor.Sectors[0].Angle = 350;
        Assert.Equal(0, floor.GetCollision(5));
        Assert.False(new FloorData(Uniform(N)).HasHoles);
    }
}

public class MapGeneratorTests
{
    private static (MapGenerator, MapTemplate) Generator(int floors)
    {
        // Zone A keeps its floor order while zone B randomizes the portal floor's angle, and each
        // zone spans five floors.
        var generator = new GameObject("Map").AddComponent<MapGenerator>();
        generator.StartFloor = Start();
        generator.FinishFloor = Uniform(FloorSectorType.Finish);
        generator.StoneFloor = Uniform(FloorSectorType.Stone);
        var zoneA = ScriptableObject.CreateInstance<MapZoneTemplate>();
        zoneA.FloorTemplates = new[] { Uniform(N), Uniform(FloorSectorType.Glue) };
        zoneA.RandomizeFloor = false;
        var zoneB = ScriptableObject.CreateInstance<MapZoneTemplate>();
        var portal = Uniform(FloorSectorType.Portal);
        portal.RandomizeAngle = true;
        zoneB.FloorTemplates = new[] { portal, Uniform(FloorSectorType.Destroyable) };
        var map = ScriptableObject.CreateInstance<MapTemplate>();
        map.Zones = new[] { zoneA, zoneB };
        map.FloorsAmount = floors;
        map.FloorsZoneSize = 5;
        return (generator, map);
    }

    [Fact]
    public void ZonesFollowEachOtherWithAStoneFloorAtEachZoneStart()
    {
        // Of 14 floors: start at 0, stone at 5 and 10, finish at 13. Zone A alternates neutral and
        // glue at 1 to 4, zone B fills 6 to 9, and zone A comes back at 11 and 12.
        var (generator, template) = Generator(14);
        var map = generator.GenerateMap(template);

        Assert.Equal(14, map.Length);
        Assert.Same(generator.StartFloor, map[0].Template);
        Assert.Same(generator.FinishFloor, map[13].Template);
        Assert.Same(generator.StoneFloor, map[5].Template);
        Assert.Same(generator.StoneFloor, map[10].Template);
        Assert.Equal(new[] { N, FloorSectorType.Glue, N, FloorSectorType.Glue }, map.Skip(1).Take(4).Select(f => f.Sectors[0].Type));
        Assert.All(map.Skip(6).Take(4), f => Assert.Contains(f.Sectors[0].Type, new[] { FloorSectorType.Portal, FloorSectorType.Destroyable }));
        Assert.All(map.Skip(11).Take(2), f => Assert.Contains(f.Sectors[0].Type, new[] { N, FloorSectorType.Glue }));
        // Two floors leave room only for start and finish.
        Assert.Equal(2, generator.GenerateMap(Generator(2).Item2).Length);
    }

    [Fact]
    public void OneSeedGivesOneMap()
    {
        var (generator, template) = Generator(40);
        // Each floor is described by its first sector type and offset. The same seed must give the
        // same text, and seed 7 a different one.
        string Describe() => string.Join(",", generator.GenerateMap(template).Select(f => f.Sectors[0].Type + "@" + f.SectorsOffset));
        UnityEngine.Random.InitState(42);
        var first = Describe();
        UnityEngine.Random.InitState(42);
        Assert.Equal(first, Describe());
        UnityEngine.Random.InitState(7);
        Assert.NotEqual(first, Describe());
    }
}

public class GameDataTests
{
    [Fact]
    public void ResultPositionsFollowTheFinishOrder()
    {
        var data = new GameData();
        // An empty result list reports 0 as the last time.
        Assert.Equal(0, data.GetLastTime());
        data.AddTime(7, 12.5f);
        data.AddTime(3, 13f);
        // Positions follow the order of AddTime, starting at 1. A ball without a time gives -1.
        Assert.Equal(1, data.GetResultPosition(7));
        Assert.Equal(2, data.GetResultPosition(3));
        Assert.Equal(-1, data.GetResultPosition(9));
        Assert.Equal(13f, data.GetLastTime());
    }
}

public class ConfigManagerTests
{
    [Fact]
    public void PlayerTakesItsOwnSlotElseTheHighestFreeOne()
    {
        var config = new GameObject("Config").AddComponent<ConfigManager>();
        var room = new Hashtable();
        // In an empty four-slot room, player 2 gets slot 1. Once slot 1 holds player 2, the answer
        // for both player 2 and player 1000000 is slot 3.
        Assert.Equal(1, config.GetPhotonRoomFreeSlot(room, 4, 2));
        room[config.GetPhotonRoomSlotKey(1)] = 2;
        Assert.Equal(3, config.GetPhotonRoomFreeSlot(room, 4, 2));
        Assert.Equal(3, config.GetPhotonRoomFreeSlot(room, 4, 1000000));
        room[config.GetPhotonRoomSlotKey(3)] = 1000000;
        // With slots 1 and 3 taken, two are free. Player 1000000 is found in slot 3, and an absent
        // player gives -1.
        Assert.Equal(2, config.GetFreeRoomSlotsAmount(room, 4));
        Assert.Equal(3, config.GetRoomSlotIndexByPlayerId(room, 1000000, 4));
        Assert.Equal(-1, config.GetRoomSlotIndexByPlayerId(room, 5, 4));
        room[config.GetPhotonRoomSlotKey(0)] = 1;
        room[config.GetPhotonRoomSlotKey(2)] = 3;
        // With all four slots filled, no slot is offered.
        Assert.Equal(-1, config.GetPhotonRoomFreeSlot(room, 4, 4));
    }
}

public class LevelManagerTests
{
    [Fact]
    public void UltimateDurationAddsTheRewardOfEveryLevelReached()
    {
        var levels = new GameObject("Levels").AddComponent<LevelManager>();
        // Rewards add up across levels: level 2 gives 0.5 and level 3 gives 0.5 + 1 = 1.5. A level
        // with no config returns null.
        levels.SetupLevelConfig("[{\"lvl\":1,\"price\":0,\"reward\":0},{\"lvl\":2,\"price\":100,\"reward\":0.5},{\"lvl\":3,\"price\":250,\"reward\":1}]");

        Assert.Equal(0f, levels.GetUltimateAdditionalDuration(1));
        Assert.Equal(0.5f, levels.GetUltimateAdditionalDuration(2));
        Assert.Equal(1.5f, levels.GetUltimateAdditionalDuration(3));
        Assert.Equal(250, levels.GetUpgradeUltimateConfig(3).Price);
        Assert.Null(levels.GetUpgradeUltimateConfig(4));
    }
}
