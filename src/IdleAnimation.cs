/// <summary>
/// Idle animation a skin can use; it holds a single value.
/// </summary>
public enum IdleAnimation
{
    Idle
}
