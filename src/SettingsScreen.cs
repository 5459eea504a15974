/*
 * Settings: the audio switch and the control sensitivity, both kept by the ConfigManager, and the
 * way to the debug info screen.
 */
using UnityEngine.UI;

public class SettingsScreen : AbstractScreen
{
    public MainSceneUIController MainSceneUIController;
    public DebugController DebugController;
    public Text AudioText;
    public Text SensitivityText;

    public override void Show()
    {
        base.Show();
        MainSceneUIController.UpdateState(MainSceneUIController.MainSceneUIState.SettingsScreen);
        UpdateView();
    }

    public override void Hide()
    {
        // Closing the debug view before the base hide means that leaving settings also takes down
        // the debug info opened from it.
        DebugController.Hide();
        base.Hide();
    }

    public void ToggleAudio()
    {
        var gameManager = GameManager.Instance;
        // Flips the stored flag; ConfigManager is updated before AudioManager is told, and the
        // labels are refreshed last from the stored value.
        var audioEnabled = !gameManager.ConfigManager.Settings.Audio;
        gameManager.ConfigManager.SetAudioEnabled(audioEnabled);
        if (audioEnabled)
        {
            gameManager.AudioManager.OnAudioEnabled();
        }
        else
        {
            gameManager.AudioManager.OnAudioDisabled();
        }

        UpdateView();
    }

    public void SetSensitivity(int sensitivity)
    {
        // The button passes the enum's underlying int, which is cast and stored without a check.
        GameManager.Instance.ConfigManager.SetMouseSensitivity((MouseSensitivity) sensitivity);
        UpdateView();
    }

    private void UpdateView()
    {
        var settings = GameManager.Instance.ConfigManager.Settings;
        AudioText.text = settings.Audio ? "Audio: on" : "Audio: off";
        // Concatenation writes the enum's member name, or its number when the stored value names
        // no member.
        SensitivityText.text = "Sensitivity: " + settings.Sensitivity;
    }
}
