/*
 * Runs online races against a local PhotonServer created per test and points PhotonNetwork at its
 * port. WireClient connections act as other players: they join rooms, send RPCs, and read what the
 * game broadcasts. xUnit builds a new class instance for each test, so each test gets a fresh
 * server, which Dispose stops. Game and GameData expose the running scene and its race state for
 * RunUntil conditions.
 */
using System.Linq;
using PlayFab;
using UnityEngine;
using Xunit;

public class OnlineTests : System.IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which is read back from Port.
    /// </summary>
    private readonly PhotonServer _server = new PhotonServer("127.0.0.1", 0);

    public OnlineTests() => PhotonNetwork.ServerAddress = "127.0.0.1:" + _server.Port;

    public void Dispose() => _server.Stop();

    private static GameSceneController Game => Play.Game;

    private static GameData Data => Play.GameData;

    /// <summary>
    /// Single throws unless exactly one waiting-players view exists. Only active icon fillers
    /// count.
    /// </summary>
    private static int ActiveWaitingIcons => Engine.FindAll<ConnectionScreenWaitingPlayers>().Single().PlayerIconFillers.Count(i => i.activeSelf);

    [Fact]
    public void G2_QuickPlayCreatesARoomFillsItWithBotsAndRewardsTheRace()
    {
        var data = Play.NewDataFolder();
        Play.Run("wait 1\n", data);
        // Box points are set on the backend before the race, so the rewards start from 3.
        Backend.Instance.Current.Currencies["BP"] = 3;
        Play.Run("wait 1\ntap QuickPlayButton\nwait 3\n", data);
        Assert.True(PhotonNetwork.inRoom);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal("D", PhotonNetwork.room.CustomProperties["league"]);

        // Data is null until the game scene has loaded, hence the null-conditional check.
        Assert.True(Engine.RunUntil(() => Data?.RoomState == GameRoomState.Started, 30));
        // One human plus three bots fill the four places, and the race ends when all four have
        // finish times.
        Assert.Equal(3, Data.Balls.Count(b => b.BallData.Bot));
        Assert.True(Engine.RunUntil(() => Data.FinishTimes.Count == 4, 150));
        var output = Play.More("wait 3\ntap ContinueButton\nwait 0.5\nshow\n");
        Assert.Contains("text RewardName", output);
        Assert.Contains("Common box", output);
        Assert.False(PhotonNetwork.connected);

        output = Play.More("tap ContinueRewardsButton\nwait 1\nshow\ntap BackButton\ntap DebugInfoButton\nshow DebugLeague\n");
        Assert.Equal("MainScreen", Engine.ActiveScene);
        var manager = Play.PlayerManager;
        Assert.Contains("text CoinsViewAmount = " + manager.GetCurrency(CurrencyType.Coins).Amount, output);
        // Two starting boxes plus the won common box. The new third slot shows a one-minute lock.
        Assert.Equal(3, manager.PlayerData.BoxItems.Count);
        Assert.Contains("text LockedTime2 = 1m 00s", output);
        Assert.Equal(Backend.Instance.Current.Currencies["BP"], manager.GetCurrency(CurrencyType.BoxPoints).Amount);
        Assert.True(manager.GetCharacterRating("char_roller") > 0);
        // The roller's rating changed, so the debug line no longer shows rating 0.
        Assert.DoesNotContain("rating: 0)", output);
    }

    [Fact]
    public void G3_CompetitionRunsTheOnlineRaceAndReturnsToTheMenu()
    {
        Play.Run("wait 1\ntap CompetitionButton\nwait 3\n");
        Assert.Equal("Competition", PhotonNetwork.room.CustomProperties["mode"]);
        Assert.True(Engine.RunUntil(() => Data?.RoomState == GameRoomState.Started, 30));
        Assert.True(Engine.RunUntil(() => Data.FinishTimes.Count == 4, 200));
        Play.More("wait 3\ntap ContinueButton\nwait 1\n");
        Assert.Equal("MainScreen", Engine.ActiveScene);
        // Coins stay at the starting 300 after the competition race.
        Assert.Equal(300, Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount);
    }

    [Fact]
    public void G5_ASecondPlayerJoinsAndLeavingBeforeTheStartFreesItsSlot()
    {
        Play.Run("wait 1\ntap QuickPlayButton\nwait 3\n");
        // The visitor becomes actor 2, gets one CreatePlayer RPC and enters with ball 2. Leaving
        // the using block disconnects it.
        using (var other = new WireClient(_server.Port, "Visitor"))
        {
            other.JoinOrCreate("QuickPlay", 1, false);
            Assert.Equal(2, other.Actor);
            Assert.Single(other.Rpcs("CreatePlayer"));
            other.EnterWithBall(2);
            Play.More("wait 0.5\n");
            Assert.Equal(2, Data.Balls.Count);
            Assert.Equal("Visitor", Game.GetBall(2).Nickname);
            Assert.Equal(2, ActiveWaitingIcons);
        }

        // After the visitor leaves, its ball and its SL2 room slot are cleared and one waiting
        // icon remains.
        Play.More("wait 0.5\n");
        Assert.Single(Data.Balls);
        Assert.Null(PhotonNetwork.room.CustomProperties["SL2"]);
        Assert.Equal(1, ActiveWaitingIcons);
    }

    [Fact]
    public void G5_WhenTheMasterLeavesTheOtherBecomesMasterAndStartsWithBots()
    {
        // The other client enters first, so the game joins as actor 2 without master rights. Slot
        // keys SL0 and SL1 hold actor ids 1 and 2.
        var other = new WireClient(_server.Port, "Host");
        other.JoinOrCreate("QuickPlay", 12345, true);
        other.EnterWithBall(0);
        Play.Run("wait 1\ntap QuickPlayButton\nwait 3\n");
        Assert.Equal(2, PhotonNetwork.player.ID);
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.Equal(2, Data.Balls.Count);
        Assert.Equal(new object[] { 1, 2 }, new[] { "SL0", "SL1" }.Select(k => PhotonNetwork.room.CustomProperties[k]));

        // Once the master drops, the game takes over as master, removes the old ball, and starts
        // with three bots.
        other.Dispose();
        Play.More("wait 0.5\n");
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Single(Data.Balls);
        Assert.True(Engine.RunUntil(() => Data.RoomState == GameRoomState.Started, 30));
        Assert.Equal(3, Data.Balls.Count(b => b.BallData.Bot));
    }

    [Fact]
    public void G5_ADropDuringTheRaceIsMarkedDisconnectedAndBothSeeTheSameRace()
    {
        Play.Run("wait 1\ntap QuickPlayButton\nwait 3\n");
        var other = new WireClient(_server.Port, "Dropper");
        other.JoinOrCreate("QuickPlay", 1, false);
        other.EnterWithBall(2);
        // Announcing the dropper as ready lets the race start. The four balls are the game's own
        // ball, the dropper's and two bots.
        other.Rpc("OnPlayerReadyToStart", "AllBufferedViaServer", other.Actor);
        Assert.True(Engine.RunUntil(() => Data?.RoomState == GameRoomState.Started, 30));
        other.Await("rpc", m => (string)m["method"] == "OnGameStart");
        Assert.Equal(4, Data.Balls.Count);

        // Reading inside the loop keeps the dropper's inbox current. It disconnects only after two
        // balls have finished, and the three balls still racing then finish.
        Assert.True(Engine.RunUntil(() => { other.Read(); return Data.FinishTimes.Count >= 2; }, 120));
        Play.More("wait 0.2\n");
        other.Read();
        other.Dispose();
        Assert.True(Engine.RunUntil(() => Data.FinishTimes.Count == 3, 150));
        var output = Play.More("wait 3\nshow\n");
        Assert.True(Game.GetBall(2).BallData.Disconnected);
        Assert.Contains("text Place4Name = Dropper", output);
        Assert.Contains("text Place4Time = Offline", output);

        // Each RPC argument arrives as a tag and value pair, so index 1 holds the value. The
        // finish times the dropper received must match the game's first finish entries in order.
        var times = other.Rpcs("GetNormalizedGameTime").Select(m => ((int)m["args"][0][1], (float)m["args"][1][1])).ToList();
        Assert.True(times.Count >= 2);
        Assert.Equal(times, Data.FinishTimes.Take(times.Count).Select(t => (t.BallId, t.Time)));
        // Each OnSectorsDestroyed message carries a floor index and a sector index, and the game's
        // map must show that sector destroyed.
        foreach (var destroyed in other.Rpcs("OnSectorsDestroyed").Select(m => m["args"].AsArray().Select(a => (int)a[1]).ToArray()))
            Assert.Equal(SectorState.Destroyed, Data.Map[destroyed[0]].Sectors[destroyed[1]].State);
    }
}

public class OnlineRulesTests : System.IDisposable
{
    private readonly PhotonServer _server = new PhotonServer("127.0.0.1", 0);

    public OnlineRulesTests() => PhotonNetwork.ServerAddress = "127.0.0.1:" + _server.Port;

    public void Dispose() => _server.Stop();

    [Fact]
    public void RandomJoinOnlyFindsOpenRoomsOfTheSameLobbyAndLeague()
    {
        // Three rooms that must not be joined: one in league A, one in the Competition lobby, and
        // one closed. The game ending up master as actor 1 shows it created its own room.
        using var league = new WireClient(_server.Port, "OtherLeague");
        league.Send(new System.Text.Json.Nodes.JsonObject
        {
            ["op"] = "create", ["name"] = "OtherLeague", ["lobby"] = "QuickPlay", ["max"] = 4, ["open"] = true,
            ["props"] = new System.Text.Json.Nodes.JsonObject { ["RS"] = new System.Text.Json.Nodes.JsonArray("i", 1), ["league"] = new System.Text.Json.Nodes.JsonArray("s", "A") },
            ["lobbyProps"] = new System.Text.Json.Nodes.JsonArray("league")
        });
        using var lobby = new WireClient(_server.Port, "OtherLobby");
        lobby.JoinOrCreate("Competition", 2, true);
        using var closed = new WireClient(_server.Port, "Closed");
        closed.JoinOrCreate("QuickPlay", 3, true);
        closed.Send(new System.Text.Json.Nodes.JsonObject { ["op"] = "setOpen", ["open"] = false });

        Play.Run("wait 1\ntap QuickPlayButton\nwait 3\n");
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(1, PhotonNetwork.player.ID);

        using var joiner = new WireClient(_server.Port, "Joiner");
        // The joiner lands in the game's room as actor 2, with actor 1 as master.
        joiner.JoinOrCreate("QuickPlay", 4, false);
        Assert.Equal(2, joiner.Actor);
        Assert.Equal(1, (int)joiner.Received.Last(m => (string)m["op"] == "joined")["master"]);
    }

    [Fact]
    public void QuickPlayRewardsChangeTheCurrenciesAndAddTheBox()
    {
        Play.Run("wait 1\n");
        var manager = Play.PlayerManager;
        // Box points start at 3 and add 2, making 5. A box costs 4, so 1 point is left. The award
        // of 5 coins takes the balance from 300 to 305, and the box joins the two already owned.
        var json = PlayFab.Json.PlayFabSimpleJson.DeserializeObject<PlayFab.Json.JsonObject>(
            "{\"box_points\":2,\"box_points_price\":4,\"box\":{\"ItemId\":\"box_common\",\"ItemInstanceId\":\"NEWBOX\",\"ItemClass\":\"box\"}}");
        manager.GetCurrency(CurrencyType.BoxPoints).Amount = 3;

        GameManager.Instance.RewardsManager.AddQuickPlayRewards(new QuickPlayRewardsData(json, 5));

        Assert.Equal(305, manager.GetCurrency(CurrencyType.Coins).Amount);
        Assert.Equal(1, manager.GetCurrency(CurrencyType.BoxPoints).Amount);
        Assert.Equal(3, manager.PlayerData.BoxItems.Count);
        Assert.Contains(manager.GetAndClearNewItemsByClass("box"), i => i.ItemInstanceId == "NEWBOX");
        Assert.True(SceneController.Instance.RewardScreen.ReadyToShow);
        // The rewards screen lists the coins, the box points and the common box in that order.
        GameManager.Instance.RewardsManager.ShowRewardsScreenWhenReady(() => { });
        var output = Play.More("show\n");
        Assert.Contains("text RewardAmount0 = x5", output);
        Assert.Contains("text RewardName1 = Box points", output);
        Assert.Contains("text RewardName2 = Common box", output);
    }
}
