/*
 * Wraps a PlayFab ItemInstance as an accessory entry in the player's inventory.
 */
using PlayFab.ClientModels;

public class PlayerAccessoryItem: PlayerInventoryItem
{
    public PlayerAccessoryItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
