/*
 * Builds, from a JSON object, what a box opening granted. Each "GrantedItems" entry is parsed into
 * an ItemInstance, and each "VirtualCurrency" key and value pair is stored as an int amount per
 * currency code.
 */
using System.Collections.Generic;

using PlayFab.ClientModels;
using PlayFab.Json;

public class BoxOpenData
{
    public List<ItemInstance> GrantedItems;
    public Dictionary<string, int> VirtualCurrency;

    public BoxOpenData(JsonObject jsonObject)
    {
        GrantedItems = new List<ItemInstance>();
        var items = (JsonArray)jsonObject["GrantedItems"];
        foreach (var item in items)
        {
            GrantedItems.Add(PlayfabHelper.ParseItemInstance((JsonObject)item));
        }
        
        VirtualCurrency = new Dictionary<string, int>();
        JsonObject currencyJsonObject = (JsonObject)jsonObject["VirtualCurrency"];
        foreach (var currency in currencyJsonObject)
        {
            // The value is unboxed as ulong before being narrowed to int, so the cast chain
            // depends on the number arriving as a boxed ulong.
            AddVirtualCurrency(currency.Key, (int)(ulong)currency.Value);
        }
    }

    private void AddVirtualCurrency(string currencyKey, int currencyAmount) {
        VirtualCurrency.Add(currencyKey, currencyAmount);
    }
}
