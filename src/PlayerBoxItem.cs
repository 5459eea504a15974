/*
 * Wraps a PlayFab ItemInstance as a box entry; Rarity is assigned after construction.
 */
using PlayFab.ClientModels;

public class PlayerBoxItem: PlayerInventoryItem                  
{
    public BoxRarity Rarity;
    
    public PlayerBoxItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
