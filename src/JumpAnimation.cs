/// <summary>
/// Jump animations a skin can use, cycled by the Next and Prev in AnimationExtensions.
/// </summary>
public enum JumpAnimation
{
    Jump,
    M_SaltoForward,
    M_SaltoBackward,
    M_Laying,
    M_Pirouette,
    M_KungFu,
    M_BackHands
}
