/*
 * Wraps a PlayFab ItemInstance as a skin entry in the player's inventory.
 */
using PlayFab.ClientModels;

public class PlayerSkinItem: PlayerInventoryItem
{
    public PlayerSkinItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
