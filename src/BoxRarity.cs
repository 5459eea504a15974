/// <summary>
/// Rarity of a reward box, from common through enhanced to rare.
/// </summary>
public enum BoxRarity
{
    Common,
    Enhanced,
    Rare
}
