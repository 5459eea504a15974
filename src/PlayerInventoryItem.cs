/*
 * Base for the inventory entry types, holding the PlayFab ItemInstance each of them wraps.
 */
using PlayFab.ClientModels;

public class PlayerInventoryItem
{
    public ItemInstance ItemInstance;
}
