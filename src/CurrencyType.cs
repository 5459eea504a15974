/// <summary>
/// Currencies a player holds; each name goes into analytics resource events.
/// </summary>
public enum CurrencyType
{
    Coins,
    BoxPoints
}
