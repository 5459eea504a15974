/// <summary>
/// Identifiers of the five win animations.
/// </summary>
public enum WinAnimation
{
    W_Jumps,
    W_MockFace,
    W_YesHand,
    W_Proud,
    W_Dub
}
