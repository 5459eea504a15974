/*
 * The main menu's start screen with the mode buttons and the hero button; showing it puts the
 * menu in its start state and brings the reward boxes in.
 */
using UnityEngine.UI;

public class StartScreen : AbstractScreen
{
    public MainSceneUIController MainSceneUIController;
    public BoxController BoxController;

    public Button TrainingButton;
    public Button QuickPlayButton;
    public Button CompetitionButton;
    public Button HeroButton;

    public override void Show()
    {
        base.Show();
        MainSceneUIController.UpdateState(MainSceneUIController.MainSceneUIState.StartScreen);
        BoxController.ShowBoxes();
    }

    public override void Hide()
    {
        base.Hide();
        BoxController.HideBoxes();
    }
}
