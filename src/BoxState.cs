public enum BoxState
{
    Locked,
    Unlocking,
    Ready,
    Wait
}
