/*
 * Runs one match's lifecycle over Photon: connect, join or create a room, take a lobby seat, build
 * the map and spawn the local player, then move the room through Created, Full, ReadyToStart and
 * Started as RPC callbacks arrive. The master client closes the room when the active count reaches
 * PlayerAmount, or when MaxWaitTime runs out, in which case it fills the empty seats with bots.
 * Ready and start times travel as absolute Photon network times, so every client counts down to
 * the same moment. Three flags, reset on each join, record which stages have passed, and
 * subclasses override the virtual steps per mode.
 */
using UnityEngine;

public class AbstractGameModeController : MonoBehaviour
{
    public GameMode GameMode;
    /// <summary>
    /// Room capacity passed to CreateRoom, and the number of seat slots scanned when active players
    /// are counted.
    /// </summary>
    public byte PlayerAmount;
    public string NamePart1;
    public string NamePart2;
    public MapTemplate MapTemplate;
    public PlayerSkinRarity BotRarity;

    public PhotonController PhotonController;
    public GameSceneController GameSceneController;
    public ConnectionScreen ConnectionScreen;
    public ProgressScreen ProgressScreen;

    /// <summary>
    /// Reset on every join; _gameStarted and _countdownPassed together decide whether
    /// CheckGameStart resends the start, and _waitTimeFinished gates bot filling.
    /// </summary>
    private bool _gameStarted;
    private bool _countdownPassed;
    private bool _waitTimeFinished;
    /// <summary>
    /// Seconds after joining before the master may close the room and fill free seats with bots.
    /// </summary>
    public float MaxWaitTime = 10;

    /// <summary>
    /// Seconds added to the current network time to get the shared countdown target.
    /// </summary>
    public double DelayBeforeStart = 5;

    public virtual void ConnectToGameServer()
    {
        // Leaves offline mode before connecting; TrainingController turns offline mode on, so this
        // must run before each online match.
        PhotonNetwork.offlineMode = false;
        PhotonController.ConnectToServer();

        ConnectionScreen.ShowWaitingPlayers();
        // No timer is shown until OnRoomReadyToStart starts one.
        ConnectionScreen.HideTimer();
        ConnectionScreen.ShowCancelButton();
        ConnectionScreen.ShowGameMode(NamePart1, NamePart2);
    }

    public virtual void OnConnectedToGameServer(GameData gameData)
    {
        JoinGameRoom(gameData);
    }

    public virtual void JoinGameRoom(GameData gameData)
    {
        PhotonController.JoinRoom(GameMode);
    }

    public virtual void OnGameRoomNotFound(GameData gameData)
    {
        // A null room name lets Photon assign one, so this client becomes the first member of a
        // fresh room for the mode.
        PhotonController.CreateRoom(null, GameMode, PlayerAmount);
    }

    public virtual void OnJoinedGameRoom(GameData gameData)
    {
        // reset connection data for re-connection after game end
        _gameStarted = false;
        _countdownPassed = false;
        _waitTimeFinished = false;

        // set room state to 'Created' after our client get instantiated
        gameData.RoomState = GameRoomState.Created;
        // Capacity is read from the joined room, so a client that joined someone else's room uses
        // that room's value.
        gameData.MaxPlayers = PhotonNetwork.room.MaxPlayers;

        var playerId = PhotonNetwork.player.ID;
        var roomProperties = PhotonNetwork.room.CustomProperties;
        var roomSeed = GameManager.Instance.ConfigManager.GetPhotonRoomRandomSeed(roomProperties);
        // grab slot in custom properties
        var slotIndex = PhotonController.GrabFreeLobbySlot(roomProperties, playerId, PlayerAmount);

        // create map for entering player
        GameSceneController.BuildMap(roomSeed, MapTemplate);

        // instantiate currently entered player
        var playerData = GameManager.Instance.PlayerManager.PlayerData;
        // The RPC behind this is buffered, so players who join later also create this ball.
        PhotonController.InstantiatePlayer(playerId, false, slotIndex, playerData.PlayerSkin);

        // update UI / activate ready to start state
        var activePlayersCount = PhotonController.GetRoomActivePlayersCount(PlayerAmount);
        ConnectionScreen.UpdatePlayersAmount(activePlayersCount, gameData.MaxPlayers);
        CheckGameRoomReadyToStart(gameData, activePlayersCount);

        // add wait time timer
        LeanTween.delayedCall(gameObject, MaxWaitTime, () => { OnWaitTimeEnd(gameData); });
    }

    public void OnWaitTimeEnd(GameData gameData)
    {
        _waitTimeFinished = true;
        CompleteRoomWithBots(gameData);
    }

    public virtual void CompleteRoomWithBots(GameData gameData)
    {
        // Acts only on the master, while still in the room, if the room is still open (a full room
        // was already closed by CheckGameRoomReadyToStart) and after the wait time.
        if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.room.IsOpen && _waitTimeFinished)
        {
            // The room is closed before bots are spawned, so no new human can take a seat that is
            // being given to a bot.
            PhotonNetwork.room.IsOpen = false;
            PhotonController.PhotonRpcController.SendRoomFull();
            var humanPlayersAmount = PhotonNetwork.room.PlayerCount;
            // PlayerCount counts Photon players only, so the gap is filled with bots. Example:
            // MaxPlayers 4 with 1 human gives 3 bots, with ids BotValue, BotValue+1 and
            // BotValue+2.
            var botsAmount = (byte)(PhotonNetwork.room.MaxPlayers - humanPlayersAmount);

            var skinManager = GameManager.Instance.SkinManager;

            // instantiate bot's on free slots
            for (byte i = 0; i < botsAmount; i++)
            {
                // generate bot
                var botSkin = skinManager.GetRandomSkin(BotRarity);

                // create bot
                // SimulatorData.BotValue is the fake playerId base for bot players
                var botId = SimulatorData.BotValue + i;
                PhotonController.InstantiatePlayer(botId, true, PhotonController.GrabFreeLobbySlot(PhotonNetwork.room.CustomProperties, botId, PlayerAmount), botSkin);
            }
        }
    }

    public virtual void OnOtherJoinedGameRoom(GameData gameData)
    {
        // The newcomer is counted in advance because its seat property may not be written yet when
        // this callback runs.
        var activePlayersCount = PhotonController.GetRoomActivePlayersCount(PlayerAmount) + 1;
        ConnectionScreen.UpdatePlayersAmount(activePlayersCount, gameData.MaxPlayers);
        CheckGameRoomReadyToStart(gameData, activePlayersCount);
    }

    public virtual void CheckGameRoomReadyToStart(GameData gameData, int activePlayersAmount)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // The room closes only on an exact match with PlayerAmount.
            if (activePlayersAmount == PlayerAmount)
            {
                PhotonNetwork.room.IsOpen = false;
                PhotonController.PhotonRpcController.SendRoomFull();
            }
        }
    }

    public virtual void OnGameRoomFull(GameData gameData)
    {
        gameData.RoomState = GameRoomState.Full;
        // After 5 seconds the master sends the countdown only if the state is still Full; once
        // OnRoomReadyToStart has set ReadyToStart, no second countdown goes out.
        LeanTween.delayedCall(gameObject, 5, () =>
        {
            if (PhotonNetwork.connected && (PhotonNetwork.isMasterClient & gameData.RoomState == GameRoomState.Full))
            {
                PhotonController.PhotonRpcController.SendRoomReadyToStart(DelayBeforeStart);
            }
        });
    }

    public virtual void OnGameStart(GameData gameData)
    {
        gameData.RoomState = GameRoomState.Started;
        ConnectionScreen.Hide();
        ProgressScreen.OnGameStart(gameData);

        // Stops CheckGameStart from sending the start again.
        _gameStarted = true;
    }

    public virtual void OnAllPlayersInstantiated(GameData gameData)
    {
        GameSceneController.SetupSimulator(PhotonNetwork.isMasterClient);
        // Each client reports ready only after all players exist and its simulator is set up;
        // OnPlayerReadyToStart collects these reports.
        PhotonController.PhotonRpcController.SendPlayerReadyToStart();
    }

    public virtual void OnCancel(GameData gameData)
    {
        // MyBall is null if the player cancels before the local ball is created.
        if (gameData.MyBall != null)
        {
            gameData.MyBall.BallData.Disconnected = true;
        }
        PhotonController.Disconnect();
        // Removes every pending delayed call on this object: the wait timer, the full-room delay
        // and the countdown.
        LeanTween.cancel(gameObject);
        GameSceneController.MoveToMainScreen();
    }

    public virtual void OnPlayerReadyToStart(int playerId, GameData gameData)
    {
        gameData.ReadyToStartPlayers.Add(playerId);
        // Bots never report ready, so the count is compared with the human PlayerCount. Example: 3
        // humans start the countdown when the third id arrives.
        if (PhotonNetwork.isMasterClient && PhotonNetwork.room.PlayerCount == gameData.ReadyToStartPlayers.Count)
        {
            PhotonController.PhotonRpcController.SendRoomReadyToStart(DelayBeforeStart);
        }
    }

    public virtual void OnRoomReadyToStart(double startTime, GameData gameData)
    {
        gameData.RoomState = GameRoomState.ReadyToStart;
        // Converts the shared absolute start time into the seconds left on this client. Example:
        // start 105.0 with network time 101.5 gives 3.5 s.
        var countdownDelta = (float) (startTime - PhotonNetwork.time);

        LeanTween.delayedCall(gameObject, countdownDelta, () =>
        {
            _countdownPassed = true;
            // Every client marks the countdown as passed, but only the master sends the start.
            if (PhotonNetwork.connected && PhotonNetwork.isMasterClient)
            {
                PhotonController.PhotonRpcController.SendGameStart();
            }
        });

        ConnectionScreen.HideWaitingPlayers();
        ConnectionScreen.StartTimer(countdownDelta);
    }

    public void CheckGameStart()
    {
        // Resends the start from this client if the countdown has passed but OnGameStart has not
        // run yet.
        if (!_gameStarted && _countdownPassed)
        {
            PhotonController.PhotonRpcController.SendGameStart();
        }
    }

    public virtual void OnFinishGame(GameData gameData)
    {
        GameSceneController.MoveToMainScreen();
    }

    public virtual void OnMyPlayerFinishGame(GameData gameData)
    {
    }

    public void OnPlayerDisconected(int playerId, GameData gameData)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Before the room is full, the leaver's seat is freed for others; after that, the
            // player stays in the match, marked as disconnected.
            switch (gameData.RoomState)
            {
                case GameRoomState.None:
                case GameRoomState.Created:
                    var slotIndex = GameManager.Instance.ConfigManager.GetRoomSlotIndexByPlayerId(PhotonNetwork.room.CustomProperties, playerId, PlayerAmount);
                    PhotonController.ReleaseLobbySlot(slotIndex);
                    PhotonController.PhotonRpcController.SendPlayerLeaveRoom(playerId);
                    break;
                case GameRoomState.Full:
                case GameRoomState.ReadyToStart:
                case GameRoomState.Started:
                    PhotonController.PhotonRpcController.SendMarkPlayerAsDisconected(playerId);
                    break;

                default:
                    // Any other state value throws.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }

    public void OnPlayerLeaveRoom(int playerId, GameData gameData)
    {
        var activePlayersCount = PhotonController.GetRoomActivePlayersCount(PlayerAmount);
        // Uses PlayerAmount as the maximum here, not gameData.MaxPlayers.
        ConnectionScreen.UpdatePlayersAmount(activePlayersCount, PlayerAmount);
    }
}
