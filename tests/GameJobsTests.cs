/*
 * Plays the game through Play scripts of taps, drags, waits, network switches and screen dumps,
 * then checks the race. The tests cover entering a mode from the menu, a Training race against
 * three bots, and cancelling while waiting or before any room is joined. They also cover bots
 * filling the room, the handling of simulator events, finish-time rounding and the map builder.
 * Play.Run begins a script and Play.More continues it. Assertions read live state through
 * Play.Game, Play.GameData, PhotonNetwork and Engine, and StartTraining is the common entry, which
 * taps Training and runs the engine until the room state is Started.
 */
using System.Linq;
using UnityEngine;
using Utils;
using Xunit;

public class GameJobsTests
{
    private static GameSceneController Game => Play.Game;

    private static GameData Data => Play.GameData;

    /// <summary>Starts Training and runs until the race has started.</summary>
    private static void StartTraining()
    {
        Play.Run("wait 1\ntap TrainingButton\nwait 2\n");
        // RunUntil gives false if the room is not Started within the limit of 30, so a race that
        // never starts fails here rather than in later assertions.
        Assert.True(Engine.RunUntil(() => Data?.RoomState == GameRoomState.Started, 30));
    }

    [Fact]
    public void M10_AModeStartsWithTheJumpOutAndNotWithoutNetwork()
    {
        Play.Run("wait 1\nnet off\ntap QuickPlayButton\nwait 2\n");
        // With the network off, Quick Play leaves the menu in place with input still enabled.
        Assert.Equal("MainScreen", Engine.ActiveScene);
        Assert.True(EventSystemEnabled());

        Play.Run("wait 1\ntap TrainingButton\nwait 0.2\n");
        // Training first plays the Jump animation on the menu player and disables the EventSystem
        // while it plays; the Game scene follows about 1.5 seconds later.
        Assert.Equal("Jump", ((MainScreenController)SceneController.Instance).MainScreenPlayer.Body.Animator.LastParameter);
        Assert.False(EventSystemEnabled());
        Play.More("wait 1.5\n");
        Assert.Equal("Game", Engine.ActiveScene);
        Assert.Equal(GameMode.Training, GameManager.Instance.GameMode);
    }

    private static bool EventSystemEnabled() => UnityEngine.EventSystems.EventSystem.current.enabled;

    [Fact]
    public void G1_TrainingRacesAgainstBotsToTheResultsAndBackToTheMenu()
    {
        StartTraining();
        var me = Game.GetMyBall();
        // Training fills the room to four balls: three bots and the local player.
        Assert.Equal(4, Data.Balls.Count);
        Assert.Equal(3, Data.Balls.Count(b => b.BallData.Bot));

        var angle = me.BallData.Angle;
        Play.More("drag 60\nwait 0.2\n");
        Assert.NotEqual(angle, me.BallData.Angle);
        // Firing UltimateReady straight on the simulator enables the ultimate button, and the
        // double tap that follows must leave the Gravity effect on the local ball.
        Data.Simulator.FireEvent(SimulatorEvent.UltimateReady, me.BallId, 10);
        Assert.True(Game.UltimateController.UltimateButton.interactable);
        Play.More("doubletap\nwait 0.3\n");
        Assert.True(me.BallData.EffectApplied(EffectType.Gravity));

        // Waits, with a limit of 150, until all four balls have finish times.
        Assert.True(Engine.RunUntil(() => Data.FinishTimes.Count == 4, 150));
        var output = Play.More("wait 3\nshow\n");
        // Each of the four result rows shows a time starting with 00:, and the local nickname sits
        // in the row of its own result position.
        for (var place = 1; place <= 4; place++) Assert.Contains("text Place" + place + "Time = 00:", output);
        Assert.Contains("text Place" + Data.GetMyResultPosition() + "Name = " + me.Nickname, output);

        output = Play.More("tap ContinueButton\nwait 1\nshow\n");
        Assert.Equal("MainScreen", Engine.ActiveScene);
        Assert.Contains("button TrainingButton", output);
        Assert.Contains("text CoinsViewAmount = 300", output);
    }

    [Fact]
    public void G4_CancelWhileWaitingReturnsToTheMenu()
    {
        var output = Play.Run("wait 1\ntap TrainingButton\nwait 13\nshow\ntap CancelButton\nwait 1\nshow\n");
        // After 13 seconds of waiting the countdown tick has played and Cancel is still on screen.
        Assert.Contains("[audio] TimerTick", output);
        Assert.Contains("button CancelButton", output);
        Assert.Equal("MainScreen", Engine.ActiveScene);
        Assert.False(PhotonNetwork.inRoom);
        // Only the dump after the last MainScreen scene line is checked for the Training button.
        Assert.Contains("button TrainingButton", output.Split("scene MainScreen").Last());

        // The cancelled room's countdown does not fire in the next room, which waits on its own.
        output = Play.More("tap TrainingButton\nwait 8\n");
        Assert.DoesNotContain("[exception]", output);
        // Eight seconds into the new room no exception is logged and the room is still Created.
        Assert.Equal(GameRoomState.Created, Data.RoomState);
    }

    [Fact]
    public void G4_CancelBeforeARoomIsJoinedShowsNoWaitingPlayerAndReturnsToTheMenu()
    {
        // Photon is pointed at port 1 on the local host, so Quick Play is cancelled before any
        // room is joined, and no WaitingPlayer entry may appear.
        PhotonNetwork.ServerAddress = "127.0.0.1:1";
        var output = Play.Run("wait 1\ntap QuickPlayButton\nwait 4\nshow\ntap CancelButton\nwait 3\n");
        Assert.Contains("button CancelButton", output);
        Assert.DoesNotContain("WaitingPlayer", output);
        Assert.DoesNotContain("[exception]", output);
        Assert.Equal("MainScreen", Engine.ActiveScene);
    }

    [Fact]
    public void BotsFillTheRoomAfterTheWaitIntoTheFreeSlotsAndTheCountdownStartsTheRace()
    {
        Play.Run("wait 1\ntap TrainingButton\nwait 5\n");
        // Five seconds in, the room is still Created with only the local ball, whose player id 1
        // holds slot SL0.
        Assert.Equal(GameRoomState.Created, Data.RoomState);
        Assert.Single(Data.Balls);
        var props = PhotonNetwork.room.CustomProperties;
        Assert.Equal(1, props["SL0"]);

        Play.More("wait 8\n");
        // Eight seconds later, bots have been added and the room is ReadyToStart and closed.
        Assert.Equal(GameRoomState.ReadyToStart, Data.RoomState);
        Assert.False(PhotonNetwork.room.IsOpen);
        // The bots take ids 1000000 to 1000002 and fill the free slots from the last one down: SL3
        // gets 1000000, SL2 gets 1000001 and SL1 gets 1000002.
        Assert.Equal(new object[] { 1, 1000002, 1000001, 1000000 }, Enumerable.Range(0, 4).Select(i => props["SL" + i]));
        Assert.Equal(new[] { 0f, 270f, 180f, 90f }, Data.Balls.Select(b => b.BallData.Angle));
        // Only player 1 is listed as ready to start; no bot id appears in ReadyToStartPlayers.
        Assert.Equal(new[] { 1 }, Data.ReadyToStartPlayers);

        // A further 5.1 seconds of countdown start the race, and the Cancel button is then
        // inactive.
        Play.More("wait 5.1\n");
        Assert.Equal(GameRoomState.Started, Data.RoomState);
        Assert.False(Engine.FindByName("CancelButton").activeInHierarchy);
    }

    [Fact]
    public void SimulatorEventsDriveTheBallsTheCountersAndTheProgressBar()
    {
        StartTraining();
        var me = Game.GetMyBall();
        var bot = Data.Balls.First(b => b != me);

        // Each OnSectorCollision payload is a ball id, a float, a sector type and two ints. A
        // Bonus hit by the local ball and one by a bot add only one coin, and the local Glue hit
        // makes GlueCount 1.
        Game.Notify(SimulatorEvent.OnSectorCollision, new EventData(new object[] { me.BallId, 0f, FloorSectorType.Bonus, 3, 0 }));
        Game.Notify(SimulatorEvent.OnSectorCollision, new EventData(new object[] { bot.BallId, 0f, FloorSectorType.Bonus, 3, 0 }));
        Game.Notify(SimulatorEvent.OnSectorCollision, new EventData(new object[] { me.BallId, 0f, FloorSectorType.Glue, 3, 0 }));
        Assert.Equal((1, 1), (Data.CollectedCoins, Data.GlueCount));

        // Glue start and end on a bot show and then hide that bot's GlueFx.
        Game.Notify(SimulatorEvent.EffectStart, new EventData(new object[] { bot.BallId, EffectType.Glue, 2 }));
        Assert.True(bot.GlueFx.activeSelf);
        Game.Notify(SimulatorEvent.EffectEnd, new EventData(new object[] { bot.BallId, EffectType.Glue }));
        Assert.False(bot.GlueFx.activeSelf);
        // A landing jump between two rockets does not keep the second from playing.
        Game.Notify(SimulatorEvent.EffectStart, new EventData(new object[] { me.BallId, EffectType.Rocket, -1 }));
        Game.Notify(SimulatorEvent.OnSectorCollision, new EventData(new object[] { me.BallId, 0f, FloorSectorType.Neutrall, 3, 0 }));
        Game.Notify(SimulatorEvent.EffectStart, new EventData(new object[] { me.BallId, EffectType.Rocket, -1 }));
        Assert.Equal("Rocket", me.Body.Animator.LastParameter);

        // After the two local rockets, the local torpedo and the bot's ghost, UltimateCount is 1,
        // and the torpedo shows the local TorpedoFx.
        Game.Notify(SimulatorEvent.EffectStart, new EventData(new object[] { me.BallId, EffectType.Torpedo, -1 }));
        Game.Notify(SimulatorEvent.EffectStart, new EventData(new object[] { bot.BallId, EffectType.Ghost, -1 }));
        Assert.Equal(1, Data.UltimateCount);
        Assert.True(me.TorpedoFx.activeSelf);

        // The other balls sit at Y -10 and the local one at -4. After FloorCompleted the local
        // icon reads 4, so the ball with the greatest Y ranks last.
        foreach (var ball in Data.Balls) ball.BallData.Y = -10;
        me.BallData.Y = -4;
        Game.Notify(SimulatorEvent.FloorCompleted, new EventData(new object[] { bot.BallId, 4 }));
        var icon = Engine.FindAll<PlayerProgressIcon>().First(i => i.PlayerId == me.BallId);
        Assert.Equal("4", icon.PositionText.text);
        // After a short wait, the icon's x must match the point between the bar's Top and Bottom
        // at the fraction Y / BottomYPos, to two decimal places.
        Play.More("wait 0.05\n");
        var bar = Game.ProgressScreen.GameProgressBar;
        Assert.Equal(Vector3.Lerp(bar.Top.position, bar.Bottom.position, me.BallData.Y / Data.SimulatorData.BottomYPos).x, icon.transform.position.x, 2);
    }

    [Fact]
    public void FinishTimesAreRoundedAndKeptInOrder()
    {
        StartTraining();
        // 12.3456 comes back as 12.346, rounded to three decimals.
        Assert.Equal(12.346f, Game.NormalizeGameTime(1, 12.3456f));
        Game.CorrectFinishingData(1000000, 12.346f);
        // Once 1000000 is recorded at 12.346, a later report of 12.2 for player 1 is pushed past
        // it, between 12.347 and 12.355, and 1000000 keeps place 1.
        var later = Game.NormalizeGameTime(1, 12.2f);
        Assert.InRange(later, 12.347f, 12.355f);
        Assert.Equal(1, Data.GetResultPosition(1000000));

        // The first to finish leaves the room: the first player is then no one.
        Data.RemoveBall(Data.BallIdToBall[1000000]);
        Assert.Null(Data.getFirstPlayer());
    }

    [Fact]
    public void MapBuilderBuildsEveryFloorFromItsPrefabsAndBreaksSectorsOnEvents()
    {
        StartTraining();
        var floors = Data.Floors;
        // One floor object is built per map entry, and the last is a FinalFloor with four result
        // positions.
        Assert.Equal(Data.Map.Length, floors.Length);
        Assert.IsType<FinalFloor>(floors.Last());
        Assert.Equal(4, ((FinalFloor)floors.Last()).ResultPositions.Length);
        // The first floor holds its map sectors plus four movable start sectors.
        Assert.Equal(Data.Map[0].Sectors.Length + 4, floors[0].Sectors.Count);
        Assert.Equal(4, Data.StartFloorMovableSectors.Count);
        for (var i = 1; i < floors.Length - 1; i++)
        {
            Assert.Equal(Data.Map[i].Sectors.Length, floors[i].Sectors.Count);
            // On each middle floor, a stone sector means exactly one satellite, and a sector's
            // left edge shows only where it has no left neighbour.
            Assert.Equal(Data.Map[i].Sectors.Any(s => s.Type == FloorSectorType.Stone), floors[i].Sattelites.Count == 1);
            Assert.All(floors[i].Sectors, s => Assert.Equal(!s.SectorData.HaveLeftNeighbour, s.LeftSide.gameObject.activeSelf));
        }
        // Sector views hold the same SectorData instance as the map, and floor 10's first sector
        // carries one StoneView satellite.
        Assert.Same(Data.Map[10].Sectors[0], floors[10].Sectors[0].SectorData);
        Assert.Single(floors[10].Sectors[0].GetTypeSattelites(typeof(StoneView)));
        // Sectors are turned about Y by the map angle plus 180 degrees, checked within 0.1 degree.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, Data.Map[5].Sectors[0].Angle + 180, 0), floors[5].Sectors[0].transform.rotation) < 0.1f);

        var sector = (BasicFloorSector)floors[1].Sectors.First(s => s is BasicFloorSector);
        var index = floors[1].Sectors.IndexOf(sector);
        // Destroying the sector through the simulator marks the view destroyed, shows its Broken
        // object and sets the map state to Destroyed. Floor 2 stays active while the final floor
        // does not.
        Data.Simulator.OnSectorsDestroyed(false, 1, index, 1);
        Assert.True(sector.SectorDestroyed);
        Assert.True(sector.Broken.activeSelf);
        Assert.Equal(SectorState.Destroyed, Data.Map[1].Sectors[index].State);
        Assert.True(floors[2].gameObject.activeSelf);
        Assert.False(floors[floors.Length - 1].gameObject.activeSelf);

        // A stone anywhere on a floor makes it a bonus floor.
        var stoneLater = Maps.Floor(Enumerable.Range(0, 16).Select(i => i == 3 ? FloorSectorType.Stone : Maps.N).ToArray());
        Assert.Single(Game.MapBuilder.BuildFloor(new FloorData(stoneLater), 1, Game.FloorHeight).Sattelites);

        // Cleaning up the level takes the finish line with the floors.
        Game.MapBuilder.CleanupLevel();
        Play.More("wait 0.05\n");
        Assert.Null(Engine.FindByName("FinishLine"));
    }
}
