/// <summary>
/// How much of one currency type a player holds.
/// </summary>
public class PlayerCurrency
{
    public CurrencyType CurrencyType;
    public int Amount;
}
