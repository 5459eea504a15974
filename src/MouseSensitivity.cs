/// <summary>
/// Three levels of mouse sensitivity, from slow to fast.
/// </summary>
public enum MouseSensitivity
{
    Slow,
    Normal,
    Fast
}
