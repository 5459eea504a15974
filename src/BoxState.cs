public enum BoxState
{
    // First, so that a slot that never held a box is in Wait, as an emptied one is.
    Wait,
    Locked,
    Unlocking,
    Ready
}
