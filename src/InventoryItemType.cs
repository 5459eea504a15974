/// <summary>
/// Kinds of inventory item; Content gives each one a name and an icon.
/// </summary>
public enum InventoryItemType
{
    CommonBox,
    EnhancedBox,
    RareBox,
    Character,
    Skin,
    AnimationWin,
    AnimationMove,
    Trail,
    Hat
}
