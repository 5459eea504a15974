/// <summary>
/// Quick-play mode: reports the player's result position and collected coins when their ball
/// finishes, shows rewards before returning to the main screen, and hides the cancel button once
/// the room is full.
/// </summary>
public class QuickGameController : AbstractGameModeController
{
    public override void OnFinishGame(GameData gameData)
    {
        GameManager.Instance.RewardsManager.ShowRewardsScreenWhenReady(() => { GameSceneController.MoveToMainScreen();});
    }

    public override void OnMyPlayerFinishGame(GameData gameData)
    {
        GameManager.Instance.PlayFabManager.OnFinishQuickPlay(gameData.GetMyResultPosition(), gameData.CollectedCoins);
    }

    public override void OnGameRoomFull(GameData gameData)
    {
        base.OnGameRoomFull(gameData);
        ConnectionScreen.HideCancelButton();
    }
}
