using PlayFab.ClientModels;

/// <summary>
/// A catalog bundle that sells one character, with its price in coins.
/// </summary>
public class PlayfabCharPack
{
    public CatalogItem Item;
    public string CharacterItemId;
    public int CoinsPrice;

    public bool IsPurchasable()
    {
        return CoinsPrice > 0;
    }
}
