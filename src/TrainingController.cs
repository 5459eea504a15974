/// <summary>
/// Offline training mode: turns on Photon offline mode instead of connecting to the server, creates
/// a named room directly rather than matchmaking, hides the waiting-player display, and removes the
/// cancel button once the game starts.
/// </summary>
public class TrainingController : AbstractGameModeController
{
    public override void ConnectToGameServer()
    {
        PhotonNetwork.offlineMode = true;

        ConnectionScreen.ShowCancelButton();
        ConnectionScreen.HideWaitingPlayers();
        ConnectionScreen.ShowGameMode(NamePart1, NamePart2);
    }

    public override void JoinGameRoom(GameData gameData)
    {
        // create training room manually
        PhotonController.CreateRoom("TrainingRoom", GameMode, PlayerAmount);
    }

    public override void OnGameStart(GameData gameData)
    {
        base.OnGameStart(gameData);
        ConnectionScreen.HideCancelButton();
    }
}
