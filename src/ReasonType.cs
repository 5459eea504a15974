/// <summary>
/// Why a currency amount changed; its name goes into the analytics resource event.
/// </summary>
public enum ReasonType
{
    LevelReward,
    BoxReward,
    UltimateUpgrade,
    PurchaseCharacter,
    PurchaseCustomizationItem
}
