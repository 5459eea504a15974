/// <summary>
/// Bounds and per-decision steps, in degrees per second, for a bot's rotation speed.
/// </summary>
public class BotConfig
{
    public float MaxAngleSpeed = 500;
    public float MinAngleSpeed = 100;
    public float Increment = 15;
    public float Decrement = 15;
}
