/*
 * Wraps a PlayFab ItemInstance as a trail entry in the player's inventory.
 */
using PlayFab.ClientModels;

public class PlayerTrailItem: PlayerInventoryItem
{
    public PlayerTrailItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
