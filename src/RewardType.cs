/// <summary>
/// Kinds of reward; RewardScreen picks a sound for each one.
/// </summary>
public enum RewardType
{
    Coins,
    BoxPoints,
    Box,
    Item
}
