/// <summary>
/// Rarity of a character; Content gives each character one of these.
/// </summary>
public enum PlayerSkinRarity
{
    Common,
    Rare,
    Legendary
}
