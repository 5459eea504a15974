/*
 * Wraps a PlayFab ItemInstance as a character entry. It carries ratings, an online count, an
 * ultimate level starting at 1, and owned skins.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;

public class PlayerCharacterItem : PlayerInventoryItem
{
    public int CurrentRating;
    public int CurrentOnlineCount;
    public int PreviousRating;
    public int UltimateLevel = 1;
    public List<PlayerSkinItem> Skins = new List<PlayerSkinItem>();

    public PlayerCharacterItem(ItemInstance itemInstance)
    {
        ItemInstance = itemInstance;
    }
}
