/// <summary>
/// Settings kept by ConfigManager: audio on or off, and sensitivity.
/// </summary>
public class SettingsData
{
    public bool Audio;
    public MouseSensitivity Sensitivity;
}
