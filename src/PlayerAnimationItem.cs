/*
 * Wraps a PlayFab ItemInstance as an animation entry in the player's inventory.
 */
using PlayFab.ClientModels;

public class PlayerAnimationItem: PlayerInventoryItem
{
    public PlayerAnimationItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
