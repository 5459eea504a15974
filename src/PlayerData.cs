/*
 * Holds a player's name, chosen skin, ads data, currency amounts and inventory. The inventory is
 * kept both as one full list and as one list per item kind.
 */
using System.Collections.Generic;

public class PlayerData
{
    public string PlayerName;
    public PlayerSkin PlayerSkin;
    public PlayerAdsData AdsData = new PlayerAdsData();

    /// <summary>
    /// These lists are readonly, so they are filled and cleared in place and never replaced.
    /// </summary>
    public readonly List<PlayerCurrency> Currencies = new List<PlayerCurrency>();
    public readonly List<PlayerInventoryItem> AllItems = new List<PlayerInventoryItem>();
    public readonly List<PlayerBoxItem> BoxItems = new List<PlayerBoxItem>();
    public readonly List<PlayerCharacterItem> CharacterItems = new List<PlayerCharacterItem>();
    public readonly List<PlayerAnimationItem> AnimationItems = new List<PlayerAnimationItem>();
    public readonly List<PlayerTrailItem> TrailItems = new List<PlayerTrailItem>();
    public readonly List<PlayerAccessoryItem> AccessoryItems = new List<PlayerAccessoryItem>();
}
