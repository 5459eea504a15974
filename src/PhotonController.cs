/*
 * Wraps PUN connection, matchmaking and seat bookkeeping, and forwards Photon callbacks to
 * GameSceneController. Rooms are matched per game mode through a TypedLobby named after the mode
 * and filtered by league. Seats live in room custom properties: each slot key holds the id of the
 * player or bot in it, and the active count is capacity minus free slots. _logicConnected is true
 * from joining a room until Disconnect, and it decides whether an unexpected drop returns to the
 * main screen.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonController : Photon.PunBehaviour
{
    public GameSceneController GameSceneController;
    public PhotonRPCController PhotonRpcController;

    private string _gameVersion;

    private bool _logicConnected;

    private void Awake()
    {
        // The application version becomes the Photon game version, so only clients with the same
        // version are matched together.
        _gameVersion = Application.version;
    }

    /// <summary>
    /// Method for creating player in network
    /// </summary>
    public void InstantiatePlayer(int ballId, bool isBot, int roomSlotIndex, PlayerSkin playerSkin)
    {
        // The element order must match the parameters of CreatePlayer in PhotonRPCController.
        object[] data = new object[]
        {
            ballId, isBot, roomSlotIndex,

            playerSkin.Template.Character,
            playerSkin.TextureIndex, playerSkin.ColorIndex, playerSkin.AccessoryIndex,
            playerSkin.TrailIndex, playerSkin.IdleAnimation, playerSkin.JumpAnimation, playerSkin.WinAnimation
        };

        // AllBuffered makes the server store the call, so players who join later also create this
        // ball.
        PhotonRpcController.photonView.RPC("CreatePlayer", PhotonTargets.AllBuffered, data);
    }

    public void ConnectToServer()
    {
        Debug.Log("Photon GameVersion=" + _gameVersion);
        PhotonNetwork.ConnectUsingSettings(_gameVersion);
        PhotonHandler.StopFallbackSendAckThread();
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        if (cause == DisconnectCause.MaxCcuReached)
        {
            Debug.LogError("Photon MaxCcuReached");
        }
    }

    public void JoinRoom(GameMode gameMode)
    {
        // Random join accepts only rooms whose league property equals the player's current league;
        // CreateRoomOptions lists that key for the lobby so the filter can see it.
        var filter = new Hashtable {{ConfigManager.LeagueKey, GameManager.Instance.PlayerManager.GetCurrentCharacterLeague()}};
        // A maximum player count of 0 accepts any room size; FillRoom prefers rooms that are
        // already filling up.
        PhotonNetwork.JoinRandomRoom(filter, 0, MatchmakingMode.FillRoom, CreateGameModeLobby(gameMode), string.Empty);
    }

    private TypedLobby CreateGameModeLobby(GameMode gameMode)
    {
        return new TypedLobby(gameMode.ToString(), LobbyType.Default);
    }

    public override void OnConnectedToMaster()
    {
        PhotonNetwork.playerName = GameManager.Instance.PlayerManager.PlayerData.PlayerName;
        GameSceneController.OnConnectedToGameServer();
    }

    public override void OnDisconnectedFromPhoton()
    {
        print("OnDisconnectedFromPhoton");
        // Returns to the main screen only during a match session and while the network is
        // available; Disconnect clears the flag first, so an intended disconnect does not trigger
        // this.
        if (_logicConnected && GameManager.Instance.NetworkChecker.IsNetworkAvailable())
        {
            GameSceneController.MoveToMainScreen();
            _logicConnected = false;
        }
    }
    
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        // A failed random join leads the scene to create a new room.
        GameSceneController.OnGameRoomNotFound();
    }

    public void CreateRoom(string roomName, GameMode gameMode, byte playersAmount)
    {
        var roomOptions = CreateRoomOptions(gameMode, playersAmount);
        PhotonNetwork.CreateRoom(roomName, roomOptions, CreateGameModeLobby(gameMode));
    }

    private static RoomOptions CreateRoomOptions(GameMode gameMode, byte playersAmount)
    {
        var roomOptions = new RoomOptions()
        {
            MaxPlayers = playersAmount,
            PlayerTtl = 10000,
            CustomRoomProperties = GameManager.Instance.ConfigManager.GetPhotonRoomCustomProperties(gameMode),
            CustomRoomPropertiesForLobby = new string[] {ConfigManager.LeagueKey}
        };
        return roomOptions;
    }

    public override void OnLeftRoom()
    {   
        
    }

    public override void OnCreatedRoom()
    {
    }

    public override void OnJoinedRoom()
    {
        _logicConnected = true;
        GameSceneController.OnJoinedGameRoom();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        GameSceneController.OnOtherJoinedGameRoom();
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        GameSceneController.OnPlayerDisconected(otherPlayer.ID);
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        // Only the client that became master reacts.
        if (newMasterClient.ID == PhotonNetwork.player.ID)
        {
            GameSceneController.SwitchToMaster();
        }
    }

    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public void Disconnect()
    {
        _logicConnected = false;
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
    }

    public int GrabFreeLobbySlot(Hashtable roomProperties, int playerid, int maxSlots)
    {
        var configManager = GameManager.Instance.ConfigManager;
        var slotIndex = configManager.GetPhotonRoomFreeSlot(roomProperties, maxSlots, playerid);
        var slotKey = configManager.GetPhotonRoomSlotKey(slotIndex);
        
        // Writes this id under the chosen slot key and returns the index for positioning.
        var changedProps = new Hashtable { { slotKey, playerid } };
        PhotonNetwork.room.SetCustomProperties(changedProps);
        return slotIndex;
    }

    public void ReleaseLobbySlot(int slotIndex)
    {
        var slotKey = GameManager.Instance.ConfigManager.GetPhotonRoomSlotKey(slotIndex);
        // A null value removes the key, which marks the slot as free again.
        var changedProps = new Hashtable { { slotKey, null } };
        PhotonNetwork.room.SetCustomProperties( changedProps );
    }

    public int GetRoomActivePlayersCount(int maxPlayers)
    {
        var freeSlotsCount = GameManager.Instance.ConfigManager.GetFreeRoomSlotsAmount(PhotonNetwork.room.CustomProperties, maxPlayers);
        // Example: capacity 4 with 1 free slot gives 3 active players.
        return maxPlayers - freeSlotsCount;
    }
}
