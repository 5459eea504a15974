/*
 * The race overlay: the progress bar with an icon per ball, the gameplay panel with the ultimate
 * button, and the results panel whose Continue ends the game.
 */
using UnityEngine;

public class ProgressScreen : AbstractScreen
{
    public GameSceneController GameSceneController;
    public GameProgressBar GameProgressBar;
    public GameObject GameplayPanel;
    public GameResultsPanel ResultsPanel;
    public Transform UltimateButtonWorldPos;

    public void OnGameStart(GameData gameData)
    {
        Show();
        GameplayPanel.SetActive(true);
        ResultsPanel.Clear();
        ResultsPanel.gameObject.SetActive(false);
        GameProgressBar.Clear();
        foreach (var ball in gameData.Balls)
        {
            GameProgressBar.AddPlayer(ball.BallId, GameSceneController.GetBallColor(ball), ball == gameData.MyBall);
        }
    }

    public void HideGameplayPanel()
    {
        GameplayPanel.SetActive(false);
    }

    public void OnBallFinish(bool isMine, string nickname, int position, string result)
    {
        ResultsPanel.AddNewPlayer(isMine, nickname, position, result);
    }

    public void OnBallDisconnected(string nickname)
    {
        ResultsPanel.DissconnectPlayer(nickname);
    }

    public void ShowResultsPanel()
    {
        ResultsPanel.gameObject.SetActive(true);
    }

    public void OnGameFinish()
    {
        GameProgressBar.Clear();
        Hide();
    }
}
