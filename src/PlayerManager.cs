/*
 * Builds and holds the local player's state in one PlayerData object, filled from PlayerPrefs (a
 * first-run flag and the name) and then from currency, catalog, inventory and user data passed in
 * by other managers. Init must run first, because nearly every member reads PlayerData.
 * SetupItemsCatalog must come before SetupInventory, since inventory sorting, box rarity and
 * character packs all look items up through GetItemConfig. SetupInventory must come before the
 * user data setups, which read or update owned characters. Everything else is linear lookups over
 * inspector lists, mappings between cosmetic enums or indices and catalog ids, rating and league
 * maths, and ultimate durations raised by character level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// NewPlayerKey and PlayerNameKey are PlayerPrefs keys used only by the name logic below.
    /// </summary>
    public const string NewPlayerKey = "NP";
    public const string PlayerNameKey = "PN";

    /// <summary>
    /// Keys of user data records read by SetupUserData. The character key holds a catalog item id;
    /// every other value is parsed as an integer index or enum value.
    /// </summary>
    public const string PlayerCharacterKey = "PC";
    public const string PlayerCharacterTextureKey = "PCT";
    public const string PlayerCharacterColorKey = "PCC";
    public const string PlayerCharacterAccessoryKey = "PCA";
    public const string PlayerCharacterTrailKey = "PCTR";
    public const string PlayerCharacterIdleAnimationKey = "PCIA";
    public const string PlayerCharacterJumpAnimationKey = "PCJA";
    public const string PlayerCharacterWinAnimationKey = "PCWA";

    /// <summary>
    /// The first three keys are matched in SetupUserReadOnlyData, and their record values are JSON
    /// text.
    /// </summary>
    public const string CharacterLevelDataKey = "level_data";
    public const string CharacterMatchingDataKey = "matching_data";
    public const string PlayerAdsDataKey = "ads_data";
    public const string PlayerBoxPointsLimitKey = "box_points_limit";
    public const string SkipBoxTimeKey = "skip_timer_seconds";
    
    public int SkipBoxTimerSeconds = 1000;
    public int BoxPointsLimit = 4;

    public BotNamesPack BotNamesPack;

    public Sprite UnknownRewardIcon;

    /// <summary>
    /// Inspector-filled lookup tables. Each Get/Find method below scans its list in order and
    /// returns the first match, so a duplicate entry behind an earlier one is never seen.
    /// </summary>
    [ElementName("Type")] public List<CurrencyConfig> CurrencyConfigs;
    [ElementName("ItemType")] public List<ItemResourceConfig> ItemResourceConfigs;

    /// <summary>
    /// Null until SetupItemsCatalog runs, and GetItemConfig iterates it, so any catalog lookup
    /// before that call throws.
    /// </summary>
    private List<CatalogItem> _itemsCatalog;
    /// <summary>
    /// Rebuilt from the catalog's "char_pack" entries each time SetupItemsCatalog runs.
    /// </summary>
    private List<PlayfabCharPack> _characterPacks;
    
    /// <summary>
    /// Instances flagged as new by AddNewItems, waiting to be drained one item class at a time by
    /// GetAndClearNewItemsByClass.
    /// </summary>
    private List<ItemInstance> NewItems = new List<ItemInstance>();

    [ElementName("Name")] public List<UltimateData> UltimateConfigs;
    [ElementName("Type")] public List<EffectConfig> EffectConfigs;
    [ElementName("DisplayName")] public List<CustomizationConfig> CustomizationConfigs;

    /// <summary>
    /// Created by Init. Currencies, item lists, skin and ads data are added later by the Setup
    /// methods.
    /// </summary>
    internal PlayerData PlayerData;
    /// <summary>
    /// Stays null until SetupLeaguesData. GetCharacterLeague then falls back to "D".
    /// </summary>
    private PlayerLeaguesDescriptor _leaguesDescriptor;

    /// <summary>
    /// Replaces any existing PlayerData with a fresh object that holds only the name, so it must
    /// run before any Setup call.
    /// </summary>
    public void Init()
    {
        PlayerData = ReadPlayerData();
    }

    private PlayerData ReadPlayerData()
    {
        // A first run is detected by NewPlayerKey being absent. The flag is written at once, so
        // the next launch reads the stored name instead of making a new one.
        var isNewPlayer = !PlayerPrefs.HasKey(NewPlayerKey);
        if (isNewPlayer)
        {
            PlayerPrefs.SetInt(NewPlayerKey, 1);
        }

        // Only the name is set here; everything else arrives through later Setup calls.
        return new PlayerData
        {
            PlayerName = ReadPlayerName(isNewPlayer)
        };
    }

    private string ReadPlayerName(bool isNewPlayer)
    {
        string playerName;
        if (isNewPlayer)
        {
            // Integer Random.Range excludes its upper bound, so the suffix runs from 10000 to
            // 99998, giving names such as "Player52731". At 11 characters these pass
            // UpdatePlayerName's 3–15 check, so they are saved. PlayerData is not yet assigned
            // during Init, so that call only writes PlayerPrefs, and the name reaches PlayerData
            // through this return value.
            playerName = "Player" + Random.Range(10000, 99999);
            UpdatePlayerName(playerName);
        }
        else
        {
            playerName = PlayerPrefs.GetString(PlayerNameKey);
        }

        return playerName;
    }

    /// <summary>
    /// Stores the result of skin.Clone() rather than the argument. Does nothing before Init has
    /// created PlayerData.
    /// </summary>
    public void UpdatePlayerSkin(PlayerSkin skin)
    {
        if (PlayerData != null)
        {
            PlayerData.PlayerSkin = skin.Clone();
        }
    }

    /// <summary>
    /// Sends the in-memory skin to PlayFabManager.UpdateActiveSkin. SetupUserCharacter calls this
    /// after choosing a default skin, so the choice is stored for the next load.
    /// </summary>
    public void SaveCurrentSkin()
    {
        GameManager.Instance.PlayFabManager.UpdateActiveSkin(PlayerData.PlayerSkin);
    }

    /// <summary>
    /// Trims the input, then accepts it only if 3 to 15 characters long inclusive. A rejected or
    /// null name returns the current name unchanged, so callers can compare the return value with
    /// their input. For example, "  ab  " trims to "ab" (2 characters) and is rejected, while "
    /// Alice " is saved and returned as "Alice".
    /// </summary>
    public string UpdatePlayerName(string newName)
    {
        if (newName == null)
        {
            return PlayerData.PlayerName;
        }

        newName = newName.Trim();

        if (newName.Length < 3)
        {
            return PlayerData.PlayerName;
        }

        if (newName.Length > 15)
        {
            return PlayerData.PlayerName;
        }

        // PlayerPrefs is written even when PlayerData is still null, which is the case during
        // first-run Init.
        PlayerPrefs.SetString(PlayerNameKey, newName);
        if (PlayerData != null)
        {
            PlayerData.PlayerName = newName;
        }

        return newName;
    }

    /// <summary>
    /// Clears every PlayerPrefs key, including the first-run flag and the name, so the next Init
    /// treats the player as new. PlayerData in memory is not changed.
    /// </summary>
    public void ResetSave()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Reseeds Unity's global random state, so the UnityEngine.Random draws that follow repeat for
    /// the same seed. This also affects any later Random call anywhere else, such as the default
    /// skin colour pick.
    /// </summary>
    public string GenerateBotName(int randomSeed, int botId)
    {
        Random.InitState(randomSeed);
        return BotNamesPack.GetRandomName(botId);
    }

    /// <summary>
    /// Adds dx to the stored amount (pass a negative dx to spend) with no lower bound, so the
    /// amount can go below zero. The currency type must already be set up by SetupCurrency, because
    /// GetCurrency returns null otherwise.
    /// </summary>
    public void ChangeCurrency(CurrencyType currencyType, int dx, ReasonType reasonType, string reasonId)
    {
        var playerCurrency = GetCurrency(currencyType);
        playerCurrency.Amount += dx;
        AnalyticsHelper.SendChangeResourcesEvent(currencyType, dx, reasonType, reasonId);
    }

    /// <summary>
    /// Returns the first matching entry, or null if SetupCurrency never added that type.
    /// </summary>
    public PlayerCurrency GetCurrency(CurrencyType currencyType)
    {
        foreach (var currency in PlayerData.Currencies)
        {
            if (currency.CurrencyType == currencyType)
            {
                return currency;
            }
        }

        return null;
    }

    public CurrencyConfig GetCurrencyConfig(CurrencyType currencyType)
    {
        foreach (var currencyConfig in CurrencyConfigs)
        {
            if (currencyConfig.Type == currencyType)
            {
                return currencyConfig;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses case-sensitive ordinal string comparison, and each configured Code must be non-null.
    /// </summary>
    public CurrencyConfig GetCurrencyConfigByCode(string currencyCode)
    {
        foreach (var currencyConfig in CurrencyConfigs)
        {
            if (currencyConfig.Code.Equals(currencyCode))
            {
                return currencyConfig;
            }
        }

        return null;
    }

    /// <summary>
    /// The currency type must have a configured entry, because the null lookup result is
    /// dereferenced directly.
    /// </summary>
    public string GetCurrencyName(CurrencyType currencyType)
    {
        return GetCurrencyConfig(currencyType).DisplayName;
    }

    /// <summary>
    /// Works in two passes. The first pass sorts every instance into its typed list; skins have no
    /// case there, so they are only collected. The second pass attaches each skin to its owning
    /// character. Running it second means a character bought in the same batch is already in
    /// CharacterItems. For example, a batch holding a skin tagged "char_a" and the character
    /// "char_a" still attaches the skin, whatever the batch order.
    /// </summary>
    public void AddInventoryItems(List<ItemInstance> inventoryItems, string source)
    {
        var instancesWithTags = new List<ItemInstance>();
        foreach (var itemInstance in inventoryItems)
        {
            AddInventoryItem(itemInstance, source);
            if (itemInstance.ItemClass != null && itemInstance.ItemClass.Equals("skin"))
            {
                instancesWithTags.Add(itemInstance);
            }
        }
        
        foreach (var instanceWithTag in instancesWithTags)
        {
            // The skin's item id must exist in the catalog.
            var item = GetItemConfig(instanceWithTag.ItemId);
            var tags = item.Tags;
            // Tags are tried in order, and the first one that equals an owned character's item id
            // wins. The break keeps the skin from attaching twice. If no tag matches, the skin is
            // recorded nowhere, not even in AllItems.
            foreach (var tag in tags)
            {
                PlayerCharacterItem playerCharacter = GetPlayerCharacterByItemId(tag);
                if (playerCharacter != null)
                {
                    PlayerSkinItem skinItem = new PlayerSkinItem(instanceWithTag);
                    playerCharacter.Skins.Add(skinItem);
                    PlayerData.AllItems.Add(skinItem);
                    break;
                }
            }
        }
    }

    public PlayerCharacterItem GetPlayerCharacterByItemId(string itemId)
    {
        foreach (var playerCharacterItem in PlayerData.CharacterItems)
        {
            if (playerCharacterItem.ItemInstance.ItemId.Equals(itemId))
            {
                return playerCharacterItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Needs PlayerSkin to be set, which normally happens in SetupUserCharacter.
    /// </summary>
    private PlayerCharacterItem GetCurrentPlayerCharacter()
    {
        var currentPlayFabId = PlayerData.PlayerSkin.Template.PlayFabId;
        return GetPlayerCharacterByItemId(currentPlayFabId);
    }

    /// <summary>
    /// Classes without a case, including "skin" and null, are added to no list. The analytics
    /// unlock event is sent for every instance whenever source is non-null, so loading the
    /// inventory (null source) stays silent while purchases report.
    /// </summary>
    private void AddInventoryItem(ItemInstance itemInstance, string source)
    {
        switch (itemInstance.ItemClass)
        {
            case "box":
                var playerBoxItem = new PlayerBoxItem(itemInstance);
                PlayerData.BoxItems.Add(playerBoxItem);
                // Rarity comes from catalog tags and instance custom data, so the box's item id
                // must be in the catalog.
                playerBoxItem.Rarity = DefineBoxRarity(playerBoxItem);
                PlayerData.AllItems.Add(playerBoxItem);
                break;
            case "char":
                var playerCharacterItem = new PlayerCharacterItem(itemInstance);
                PlayerData.CharacterItems.Add(playerCharacterItem);
                PlayerData.AllItems.Add(playerCharacterItem);
                break;
            // All three animation classes share one AnimationItems list.
            case "anim":
            case "anim_win":
            case "anim_move":
                var playerAnimationItem = new PlayerAnimationItem(itemInstance);
                PlayerData.AnimationItems.Add(playerAnimationItem);
                PlayerData.AllItems.Add(playerAnimationItem);
                break;
            case "trail":
                var playerTrailItem = new PlayerTrailItem(itemInstance);
                PlayerData.TrailItems.Add(playerTrailItem);
                PlayerData.AllItems.Add(playerTrailItem);
                break;
            case "hat":
                var playerAccessoryItem = new PlayerAccessoryItem(itemInstance);
                PlayerData.AccessoryItems.Add(playerAccessoryItem);
                PlayerData.AllItems.Add(playerAccessoryItem);
                break;
        }

        if (source != null)
        {
            AnalyticsHelper.SendUnlockEvent(itemInstance.ItemClass, itemInstance.ItemId, source);
        }
    }

    /// <summary>
    /// Every key must match a configured currency Code. Entries are appended, so calling this twice
    /// creates duplicates, and GetCurrency then returns the first one.
    /// </summary>
    public void SetupCurrency(Dictionary<string, int> currencies)
    {
        foreach (var currency in currencies)
        {
            var currencyConfig = GetCurrencyConfigByCode(currency.Key);
            var playerCurrency = new PlayerCurrency
            {
                CurrencyType = currencyConfig.Type,
                Amount = currency.Value
            };
            PlayerData.Currencies.Add(playerCurrency);
        }
    }

    /// <summary>
    /// Keeps a reference to the catalog list and rebuilds the character packs from it.
    /// </summary>
    public void SetupItemsCatalog(List<CatalogItem> itemsCatalog)
    {
        _itemsCatalog = itemsCatalog;
        SetupCharPacks(_itemsCatalog);
    }

    private void SetupCharPacks(List<CatalogItem> itemsCatalog)
    {
        _characterPacks = new List<PlayfabCharPack>();

        foreach (var item in itemsCatalog)
        {
            if (item.ItemClass != null && item.ItemClass.Equals("char_pack"))
            {
                _characterPacks.Add(CreateCharPack(item));
            }
        }
    }

    /// <summary>
    /// The pack's character is the first bundled item whose catalog class is "char". If there is
    /// none, CharacterItemId is left unset. The bundle must be non-null, and every bundled id
    /// checked must exist in the catalog.
    /// </summary>
    private PlayfabCharPack CreateCharPack(CatalogItem catalogItem)
    {
        var playfabCharPack = new PlayfabCharPack
        {
            Item = catalogItem
        };

        foreach (var itemId in catalogItem.Bundle.BundledItems)
        {
            var bundlerItem = GetItemConfig(itemId);
            if (bundlerItem.ItemClass != null && bundlerItem.ItemClass.Equals("char"))
            {
                playfabCharPack.CharacterItemId = itemId;
                break;
            }
        }

        playfabCharPack.CoinsPrice = GetItemCoinsPrice(catalogItem);
        return playfabCharPack;
    }

    /// <summary>
    /// Finds a pack by the character item it contains, not by the pack's own id.
    /// </summary>
    public PlayfabCharPack GetCharPack(string charId)
    {
        foreach (var playfabCharPack in _characterPacks)
        {
            if (playfabCharPack.CharacterItemId.Equals(charId))
            {
                return playfabCharPack;
            }
        }

        return null;
    }

    /// <summary>
    /// A null source means no unlock analytics are sent for the items loaded at startup.
    /// </summary>
    public void SetupInventory(List<ItemInstance> inventory)
    {
        AddInventoryItems(inventory, null);
    }

    /// <summary>
    /// Linear scan that returns null when the id is absent. Many callers use the result directly,
    /// so ids passed through them must exist in the catalog.
    /// </summary>
    public CatalogItem GetItemConfig(string itemId)
    {
        foreach (var catalogItem in _itemsCatalog)
        {
            if (catalogItem.ItemId.Equals(itemId))
            {
                return catalogItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the instance is not among the owned boxes, and GetBoxName dereferences
    /// that result.
    /// </summary>
    public PlayerBoxItem GetPlayerBoxByInstanceId(string instanceId)
    {
        foreach (var playerBoxItem in PlayerData.BoxItems)
        {
            if (playerBoxItem.ItemInstance.ItemInstanceId.Equals(instanceId))
            {
                return playerBoxItem;
            }
        }

        return null;
    }

    /// <summary>
    /// The "rare" tag wins over "common". A common box becomes Enhanced when its currency
    /// multiplier is above 1: tags ["common"] with multiplier "1.5" give Enhanced, while "1" or no
    /// multiplier gives Common. A box with neither tag logs a warning and counts as Common.
    /// </summary>
    public BoxRarity DefineBoxRarity(PlayerBoxItem playerBox)
    {
        var catalogItem = GetItemConfig(playerBox.ItemInstance.ItemId);
        var tags = catalogItem.Tags;
        if (tags.Contains("rare"))
        {
            return BoxRarity.Rare;
        }

        if (tags.Contains("common"))
        {
            var boxCurrencyMultiplier = GetBoxCurrencyMultiplier(playerBox);
            if (boxCurrencyMultiplier > 1f)
            {
                return BoxRarity.Enhanced;
            }
            else
            {
                return BoxRarity.Common;
            }
        }

        Debug.LogWarning("Unknown box rarity");
        return BoxRarity.Common;
    }

    /// <summary>
    /// Boxes are named by the rarity of the owned instance, so instanceId must be in BoxItems.
    /// Every other class uses the catalog display name.
    /// </summary>
    public string GetItemName(string itemId, string instanceId)
    {
        var catalogItem = GetItemConfig(itemId);
        switch (catalogItem.ItemClass)
        {
            case "box":
                return GetBoxName(instanceId);
            default:
                return catalogItem.DisplayName;
        }
    }

    public string GetBoxName(string boxInstanceId)
    {
        var playerBox = GetPlayerBoxByInstanceId(boxInstanceId);
        return GetBoxName(playerBox.Rarity);
    }

    /// <summary>
    /// Each box type must have an ItemResourceConfig, because the lookup result is dereferenced.
    /// The final return is reached only by values outside the three cases.
    /// </summary>
    public string GetBoxName(BoxRarity boxRarity)
    {
        switch (boxRarity)
        {
            case BoxRarity.Common:
                return FindItemResourceConfig(InventoryItemType.CommonBox).CustomName;
            case BoxRarity.Enhanced:
                return FindItemResourceConfig(InventoryItemType.EnhancedBox).CustomName;
            case BoxRarity.Rare:
                return FindItemResourceConfig(InventoryItemType.RareBox).CustomName;
        }

        return "Unknown box";
    }

    private float GetBoxCurrencyMultiplier(PlayerBoxItem boxItem)
    {
        var customData = boxItem.ItemInstance.CustomData;
        if (customData != null && customData.ContainsKey("currency_multiplier"))
        {
            // Invariant culture makes "1.5" parse as 1.5 even on devices whose locale uses a comma
            // as the decimal separator. Text that is not a number throws FormatException.
            return float.Parse(customData["currency_multiplier"], System.Globalization.CultureInfo.InvariantCulture);
        }

        // A missing multiplier counts as 1, which DefineBoxRarity treats as Common.
        return 1f;
    }

    /// <summary>
    /// The unlock time is set on the owned box item before the controller starts the timer. If the
    /// instance is not owned, null is passed as the box.
    /// </summary>
    public void StartBoxUnlocking(string boxInstanceId, int unlockTime, int serverTime)
    {
        BoxController.Instance.SetBoxUnlockTime(FindBoxItemByInstanceId(boxInstanceId), unlockTime);
        BoxController.Instance.StartBoxUnlocking(boxInstanceId, unlockTime, serverTime);
    }

    public void UpdateBoxState(string boxInstanceId, int serverTime)
    {
        BoxController.Instance.UpdateBoxState(boxInstanceId, serverTime);
    }

    /// <summary>
    /// Takes the box out of BoxItems and then hands it to BoxController and RewardsManager. Only
    /// BoxItems is changed here. If the instance id is not found, null is passed to AddBoxRewards.
    /// </summary>
    public void OpenBox(string boxItemId, string boxInstanceId, BoxOpenData boxOpenData)
    {
        PlayerBoxItem playerBoxItem = null;
        // An index loop is used because removing inside a foreach would throw. Breaking right
        // after RemoveAt keeps the index valid.
        for (int i = 0; i < PlayerData.BoxItems.Count; i++)
        {
            if (PlayerData.BoxItems[i].ItemInstance.ItemInstanceId.Equals(boxInstanceId))
            {
                playerBoxItem = PlayerData.BoxItems[i];
                PlayerData.BoxItems.RemoveAt(i);
                break;
            }
        }

        BoxController.Instance.OpenBox(boxInstanceId);
        GameManager.Instance.RewardsManager.AddBoxRewards(playerBoxItem, boxOpenData);
    }

    public PlayerBoxItem FindBoxItemByInstanceId(string boxInstanceId)
    {
        foreach (var playerBoxItem in PlayerData.BoxItems)
        {
            if (playerBoxItem.ItemInstance.ItemInstanceId.Equals(boxInstanceId))
            {
                return playerBoxItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Keys not listed here are ignored. The level and matching updates skip characters that are
    /// not in CharacterItems, so SetupInventory must run first.
    /// </summary>
    public void SetupUserReadOnlyData(Dictionary<string, UserDataRecord> userData)
    {
        foreach (var userDataSet in userData)
        {
            switch (userDataSet.Key)
            {
                case CharacterLevelDataKey:
                    SetupCharacterLevels(userDataSet.Value.Value);
                    break;
                case CharacterMatchingDataKey:
                    SetupCharacterMatchingData(userDataSet.Value.Value);
                    break;
                case PlayerAdsDataKey:
                    SetupPlayerAdsData(userDataSet.Value.Value);
                    break;
            }
        }
    }

    /// <summary>
    /// Values are gathered into locals first, so the records' order does not matter and the skin is
    /// built once. Keys that are missing stay null, and SetupUserCharacter turns those into
    /// defaults.
    /// </summary>
    public void SetupUserData(Dictionary<string, UserDataRecord> userData)
    {
        string characterId = null;
        string skinTextureId = null;
        string skinColorId = null;
        string accessoryId = null;
        string trailId = null;
        string idleAnimationId = null;
        string jumpAnimationId = null;
        string winAnimationId = null;
        
        foreach (var userDataSet in userData)
        {
            switch (userDataSet.Key)
            {
                case PlayerCharacterKey:
                    characterId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterTextureKey:
                    skinTextureId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterColorKey:
                    skinColorId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterAccessoryKey:
                    accessoryId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterTrailKey:
                    trailId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterIdleAnimationKey:
                    idleAnimationId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterJumpAnimationKey:
                    jumpAnimationId = userDataSet.Value.Value;
                    break;
                case PlayerCharacterWinAnimationKey:
                    winAnimationId = userDataSet.Value.Value;
                    break;
            }
        }

        SetupUserCharacter(characterId, 
            skinTextureId, skinColorId, 
            accessoryId, trailId, 
            idleAnimationId, 
            jumpAnimationId, winAnimationId );
    }

    /// <summary>
    /// Expects a JSON array of CharacterLevelData and applies each entry by its character id.
    /// </summary>
    private void SetupCharacterLevels(string levelsJson)
    {
        var levelDatas = new SimpleJsonInstance().DeserializeObject<CharacterLevelData[]>(levelsJson);
        foreach (var levelData in levelDatas)
        {
            UpdateCharacteLevel(levelData.CharacterId, levelData);
        }
    }

    /// <summary>
    /// Each entry goes through UpdateCharacterRating without an ultimate type, so loading never
    /// sends the league_change event.
    /// </summary>
    private void SetupCharacterMatchingData(string matchingDataJson)
    {
        var matchingDatas = new SimpleJsonInstance().DeserializeObject<CharacterMatchingData[]>(matchingDataJson);
        foreach (var matchingData in matchingDatas)
        {
            UpdateCharacterRating(matchingData.CharacterId, matchingData);
        }
    }

    /// <summary>
    /// Replaces the AdsData that CanViewAds and OnShowAds read and change.
    /// </summary>
    private void SetupPlayerAdsData(string adsDataJson)
    {
        var playerAdsData = new SimpleJsonInstance().DeserializeObject<PlayerAdsData>(adsDataJson);
        GameManager.Instance.PlayerManager.PlayerData.AdsData = playerAdsData;
    }

    /// <summary>
    /// With no stored character, builds a default skin: the first owned character (CharacterItems
    /// must not be empty), texture 0, a random colour and default animations. It then saves that
    /// skin back. With a stored character, texture and colour must be present integer strings,
    /// because int.Parse throws on null. The other fields fall back to defaults when absent.
    /// </summary>
    private void SetupUserCharacter(string characterId, 
        string skinTextureId, string skinColorId, 
        string accessoryId, string trailId, 
        string idleAnimationId,
        string jumpAnimationId, string winAnimationId)
    {
        PlayerCharacterTemplate charTemplate;
        int skinColorIndex;
        int skinTextureIndex;
        int accessoryIndex;
        int trailIndex;
        IdleAnimation idleAnimation;
        JumpAnimation jumpAnimation;
        WinAnimation winAnimation;

        bool needUpdateData = false;

        if (characterId == null)
        {
            var firstCharPfId = PlayerData.CharacterItems[0].ItemInstance.ItemId;
            charTemplate = GameManager.Instance.SkinManager.GetCharacterSkinByPlayFabId(firstCharPfId);
            skinTextureIndex = 0;
            // The integer Range excludes its maximum, so the result is a valid colour index. A
            // template with 4 colours yields 0 to 3.
            skinColorIndex = Random.Range(0, charTemplate.Colors.Length);
            accessoryIndex = 0;
            trailIndex = 0;
            idleAnimation = IdleAnimation.Idle;
            jumpAnimation = JumpAnimation.Jump;
            winAnimation = WinAnimation.W_Jumps;

            needUpdateData = true;
        }
        else
        {
            charTemplate = GameManager.Instance.SkinManager.GetCharacterSkinByPlayFabId(characterId);
            skinTextureIndex = int.Parse(skinTextureId);
            skinColorIndex = int.Parse(skinColorId);
            accessoryIndex = accessoryId == null ? 0 : int.Parse(accessoryId);
            trailIndex = trailId == null ? 0 : int.Parse(trailId);
            // The enum casts are not range-checked, so a stored "3" becomes (IdleAnimation)3
            // whether or not that value is defined.
            idleAnimation = idleAnimationId == null ? IdleAnimation.Idle : (IdleAnimation) int.Parse(idleAnimationId);
            jumpAnimation = jumpAnimationId == null ? JumpAnimation.Jump : (JumpAnimation) int.Parse(jumpAnimationId);
            winAnimation = winAnimationId == null ? WinAnimation.W_Jumps : (WinAnimation) int.Parse(winAnimationId);
        }

        PlayerData.PlayerSkin = new PlayerSkin(charTemplate, skinTextureIndex, skinColorIndex, 
            accessoryIndex, trailIndex, 
            idleAnimation, jumpAnimation, winAnimation);

        if (needUpdateData)
        {
            SaveCurrentSkin();
        }
    }

    /// <summary>
    /// Box icons always use the CommonBox config, whatever the box's rarity, and "anim" shares the
    /// win-animation icon. An unknown class or a missing resource config falls back to
    /// UnknownRewardIcon. The item id must be in the catalog.
    /// </summary>
    public Sprite GetItemIcon(string itemId)
    {
        var catalogItem = GetItemConfig(itemId);
        ItemResourceConfig itemSpriteConfig = null;
        switch (catalogItem.ItemClass)
        {
            case "box":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.CommonBox);
                break;
            case "char":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.Character);
                break;
            case "skin":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.Skin);
                break;
            case "anim":
            case "anim_win":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.AnimationWin);
                break;
            case "anim_move":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.AnimationMove);
                break;
            case "trail":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.Trail);
                break;
            case "hat":
                itemSpriteConfig = FindItemResourceConfig(InventoryItemType.Hat);
                break;
        }

        return itemSpriteConfig != null ? itemSpriteConfig.ItemIcon : UnknownRewardIcon;
    }

    /// <summary>
    /// Returns null when no config exists for the type. GetItemIcon handles that; GetBoxName does
    /// not.
    /// </summary>
    public ItemResourceConfig FindItemResourceConfig(InventoryItemType itemType)
    {
        foreach (var itemSpriteConfig in ItemResourceConfigs)
        {
            if (itemSpriteConfig.ItemType == itemType)
            {
                return itemSpriteConfig;
            }
        }

        return null;
    }

    public UltimateData GetUltimateConfig(UltimateType ultimateType)
    {
        foreach (var ultimateData in UltimateConfigs)
        {
            if (ultimateData.Type == ultimateType)
            {
                return ultimateData;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps the ultimate to its matching effect type and applies the current character's level
    /// bonus. Any ultimate other than these three throws.
    /// </summary>
    public EffectConfig GetCurrentCharacterUltimateEffectConfig(UltimateType ultimateType)
    {
        switch (ultimateType)
        {
            case UltimateType.Gravity:
                return GetCurrentCharacterEffectConfig(EffectType.Gravity);
            case UltimateType.Ghost:
                return GetCurrentCharacterEffectConfig(EffectType.Ghost);
            case UltimateType.Torpedo:
                return GetCurrentCharacterEffectConfig(EffectType.Torpedo);
            default:
                throw new ArgumentOutOfRangeException("ultimateType", ultimateType, null);
        }
    }

    /// <summary>
    /// The same ultimate type serves both as the effect and as the character's ultimate, so the
    /// level bonus always applies. For example, Ghost gives the base Ghost duration plus the bonus
    /// for characterItem.UltimateLevel.
    /// </summary>
    public EffectConfig GetCharacterUltimateEffectConfig(UltimateType ultimateType, PlayerCharacterItem characterItem)
    {
        switch (ultimateType)
        {
            case UltimateType.Gravity:
                return GetCharacterEffectConfig(GetBaseEffectConfig(EffectType.Gravity), characterItem, ultimateType);
            case UltimateType.Ghost:
                return GetCharacterEffectConfig(GetBaseEffectConfig(EffectType.Ghost), characterItem, ultimateType);
            case UltimateType.Torpedo:
                return GetCharacterEffectConfig(GetBaseEffectConfig(EffectType.Torpedo), characterItem, ultimateType);
            default:
                throw new ArgumentOutOfRangeException("ultimateType", ultimateType, null);
        }
    }

    /// <summary>
    /// Base durations only, with no level bonus.
    /// </summary>
    public EffectConfig  GetrUltimateBaseEffectConfig(UltimateType ultimateType)
    {
        switch (ultimateType)
        {
            case UltimateType.Gravity:
                return GetBaseEffectConfig(EffectType.Gravity);
            case UltimateType.Ghost:
                return GetBaseEffectConfig(EffectType.Ghost);
            case UltimateType.Torpedo:
                return GetBaseEffectConfig(EffectType.Torpedo);
            default:
                throw new ArgumentOutOfRangeException("ultimateType", ultimateType, null);
        }
    }

    /// <summary>
    /// Returns null when no config exists for the type. GetCharacterEffectConfig dereferences the
    /// base config, so every effect used must be configured.
    /// </summary>
    public EffectConfig GetBaseEffectConfig(EffectType effectType)
    {
        foreach (var effectConfig in EffectConfigs)
        {
            if (effectConfig.Type == effectType)
            {
                return effectConfig;
            }
        }

        return null;
    }

    public EffectConfig GetCurrentCharacterEffectConfig(EffectType effectType)
    {
        return GetCurrentCharacterEffectConfig(GetBaseEffectConfig(effectType));
    }

    /// <summary>
    /// The bonus applies only when the effect matches the current character's own ultimate. If that
    /// ultimate is Ghost and the Gravity effect is asked for, the result is the plain base Gravity
    /// duration.
    /// </summary>
    public EffectConfig GetCurrentCharacterEffectConfig(EffectConfig baseEffectConfig)
    {
        return GetCharacterEffectConfig(baseEffectConfig, GameManager.Instance.PlayerManager.GetCurrentPlayerCharacter(),
            GameManager.Instance.PlayerManager.PlayerData.PlayerSkin.Template.UltimateType);
    }

    /// <summary>
    /// Returns a new EffectConfig whose duration is base plus bonus; the base config object is not
    /// modified. For example, a base of 5 plus a bonus of 1.5 gives 6.5.
    /// </summary>
    public EffectConfig GetCharacterEffectConfig(EffectConfig baseEffectConfig, PlayerCharacterItem characterItem, UltimateType ultimateType)
    {

        var additionalDuration = GetCharacterEffectAdditionalDuration(baseEffectConfig.Type, characterItem, ultimateType);
        return new EffectConfig(baseEffectConfig.Type, baseEffectConfig.Duration + additionalDuration);
    }

    /// <summary>
    /// Rocket, Portal and Glue never get a bonus, and any other EffectType value throws.
    /// characterItem is read only when the bonus applies, so it may be null for effects that do not
    /// match the ultimate.
    /// </summary>
    public float GetCharacterEffectAdditionalDuration(EffectType effectType, PlayerCharacterItem characterItem, UltimateType ultimateType)
    {
        var additionalDuration = 0f;
        switch (effectType)
        {
            case EffectType.Rocket:
            case EffectType.Portal:
            case EffectType.Glue:
                break;
            case EffectType.Gravity:
                if (ultimateType == UltimateType.Gravity)
                {
                    additionalDuration =
                        GameManager.Instance.LevelManager.GetUltimateAdditionalDuration(characterItem.UltimateLevel);
                }
                break;
            case EffectType.Ghost:
                if (ultimateType == UltimateType.Ghost)
                {
                    additionalDuration =
                        GameManager.Instance.LevelManager.GetUltimateAdditionalDuration(characterItem.UltimateLevel);
                }
                break;
            case EffectType.Torpedo:
                if (ultimateType == UltimateType.Torpedo)
                {
                    additionalDuration = GameManager.Instance.LevelManager.GetUltimateAdditionalDuration(characterItem.UltimateLevel);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return additionalDuration;
    }

    /// <summary>
    /// Resolves the enum to a template through SkinManager, then compares the template's PlayFabId
    /// with owned character item ids.
    /// </summary>
    public bool HaveCharacter(PlayerSkinCharacter character)
    {
        var playFabPlayerCharacter = GameManager.Instance.SkinManager.GetCharacterSkin(character);
        var charPlayfabId = playFabPlayerCharacter.PlayFabId;
        foreach (var characterItem in PlayerData.CharacterItems)
        {
            if (characterItem.ItemInstance.ItemId.Equals(charPlayfabId))
            {
                return true;
            }
        }

        return false;
    }

    public string GetCurrentCharacterLeague()
    {
        var characterId = PlayerData.PlayerSkin.Template.PlayFabId;
        return GetCharacterLeague(characterId);
    }

    /// <summary>
    /// Without a leagues descriptor, every character reports league "D".
    /// </summary>
    public string GetCharacterLeague(string characterId)
    {
        if (_leaguesDescriptor != null)
        {
            var rating = GetCharacterRating(characterId);
            return _leaguesDescriptor.GetLeague(rating).Name;
        }
        
        return "D";
    }

    /// <summary>
    /// Averages the rating over matches played. The previous season's rating counts only when it is
    /// above zero, and then adds ResetNumber to the divisor. Integer division truncates. Example:
    /// current 300 over 2 matches, previous 500, ResetNumber 3 gives (300+500)/(2+3) = 160. With
    /// previous 0 it gives 300/2 = 150. Zero matches and no previous rating returns 0. The
    /// character must be owned.
    /// </summary>
    public int GetCharacterRating(string characterId)
    {
        var playerCharacter = GetPlayerCharacterByItemId(characterId);
        var sumRating = playerCharacter.CurrentRating;
        var validOnlineCount = playerCharacter.CurrentOnlineCount;

        if (playerCharacter.PreviousRating > 0)
        {
            sumRating += playerCharacter.PreviousRating;
            // Requires SetupLeaguesData to have run before any character with a PreviousRating
            // above zero is rated.
            validOnlineCount += _leaguesDescriptor.ResetNumber;
        }

        if (validOnlineCount == 0)
        {
            return 0;
        }
        
        return sumRating / validOnlineCount;
    }


    public void SetupLeaguesData(PlayerLeaguesDescriptor leaguesDescriptor)
    {
        _leaguesDescriptor = leaguesDescriptor;
    }

    /// <summary>
    /// The league is computed before and after the three fields are overwritten. The analytics
    /// event fires only when the league changes and an ultimate type was passed, so bulk loading
    /// stays silent. Characters that are not owned are ignored.
    /// </summary>
    public void UpdateCharacterRating(string characterId, CharacterMatchingData characterRating, UltimateType? ultimateType = null)
    {
        var playerCharacterItem = GetPlayerCharacterByItemId(characterId);
        if (playerCharacterItem != null)
        {
            var previousLeague = GetCharacterLeague(characterId);
            
            playerCharacterItem.CurrentRating = characterRating.CurrentRating;
            playerCharacterItem.CurrentOnlineCount = characterRating.CurrentOnlineCount;
            playerCharacterItem.PreviousRating = characterRating.PreviousRating;

            var newLeague = GetCharacterLeague(characterId);
            if (!previousLeague.Equals(newLeague) && ultimateType.HasValue)
            {
                AnalyticsHelper.SendEvent("league_change", "pevious_league_id", previousLeague,"new_league_id", newLeague);
            }
        }
    }

    /// <summary>
    /// The level stored here drives the ultimate duration bonus. Characters that are not owned are
    /// ignored.
    /// </summary>
    public void UpdateCharacteLevel(string characterId, CharacterLevelData levelData)
    {
        var playerCharacterItem = GetPlayerCharacterByItemId(characterId);
        if (playerCharacterItem != null)
        {
            playerCharacterItem.UltimateLevel = levelData.UltimateLevel;
        }
    }

    /// <summary>
    /// The currency must be set up. An amount exactly equal to the price counts as enough.
    /// </summary>
    public bool HaveEnoughCurrency(CurrencyType curencyType, int coinsPrice)
    {
        var playerCurrency = GetCurrency(curencyType);
        return playerCurrency.Amount >= coinsPrice;
    }

    /// <summary>
    /// Ads are allowed while the counter is positive. After that, they are allowed again once
    /// server time reaches SkipTime. AdsData must be loaded first.
    /// </summary>
    public bool CanViewAds()
    {
        if (PlayerData.AdsData.RemainsCounter > 0)
        {
            return true;
        }

        return PlayerData.AdsData.SkipTime <= GameManager.Instance.PlayFabManager.GetServerTimeSeconds();
    }

    public void AddPurchasedCharacter(List<ItemInstance> charInstances)
    {
        AddInventoryItems(charInstances, "CharacterPurchase");
    }

    public void AddPurchasedCustomizationItem(List<ItemInstance> itemInstances)
    {
        AddInventoryItems(itemInstances, "CustomizationItemPurchase");
    }

    /// <summary>
    /// The counter drops below zero only when an ad is shown after the allowance has run out. It
    /// then refills to DefaultAmount - 1, so the ad just shown counts against the new allowance,
    /// and a cooldown starts. Example: DefaultAmount 5 and counter 0 gives -1, which resets to 4
    /// with SkipTime set to now + TimerSecond. The next four ads pass on the counter alone.
    /// </summary>
    public void OnShowAds()
    {
        PlayerData.AdsData.RemainsCounter--;
        if (PlayerData.AdsData.RemainsCounter < 0)
        {
            var adsConfig = GameManager.Instance.AdsManager.AdsConfig;
            PlayerData.AdsData.RemainsCounter = GameManager.Instance.AdsManager.AdsConfig.DefaultAmount - 1;
            PlayerData.AdsData.SkipTime = GameManager.Instance.PlayFabManager.GetServerTimeSeconds() +
                                          adsConfig.TimerSecond;
        }
    }

    public CustomizationConfig GetCustomizationConfig(CustomizationSlotType slotType)
    {
        foreach (var customizationConfig in CustomizationConfigs)
        {
            if (customizationConfig.Type == slotType)
            {
                return customizationConfig;
            }
        }

        return null;
    }

    /// <summary>
    /// Catalog ids do not follow the enum's order, so this table is the only link between them. A
    /// new JumpAnimation value needs a case here, or it throws.
    /// </summary>
    public string JumpAnimToId(JumpAnimation jumpAnim)
    {
        switch (jumpAnim)
        {
            case JumpAnimation.Jump:
                return "anim_move_default";
            case JumpAnimation.M_SaltoForward:
                return "anim_move_1";
            case JumpAnimation.M_SaltoBackward:
                return "anim_move_5";
            case JumpAnimation.M_Laying:
                return "anim_move_6";
            case JumpAnimation.M_Pirouette:
                return "anim_move_4";
            case JumpAnimation.M_KungFu:
                return "anim_move_3";
            case JumpAnimation.M_BackHands:
                return "anim_move_2";
            default:
                throw new ArgumentOutOfRangeException("jumpAnim", jumpAnim, null);
        }
    }

    public CatalogItem JumpAnimToConfig(JumpAnimation jumpAnim)
    {
        return GetItemConfig(JumpAnimToId(jumpAnim));
    }

    /// <summary>
    /// Same pattern for victory animations; a new WinAnimation value needs a case here.
    /// </summary>
    public string WinAnimToId(WinAnimation winAnim)
    {
        switch (winAnim)
        {
            case WinAnimation.W_Jumps:
                return "anim_victory_default";
            case WinAnimation.W_MockFace:
                return "anim_victory_2";
            case WinAnimation.W_YesHand:
                return "anim_victory_3";
            case WinAnimation.W_Proud:
                return "anim_victory_1";
            case WinAnimation.W_Dub:
                return "anim_victory_4";
            default:
                throw new ArgumentOutOfRangeException("winAnim", winAnim, null);
        }
    }

    /// <summary>
    /// Converts the accessory index stored under the PCA key into a catalog id. Index 0 means no
    /// accessory and returns null. Indices outside 0 to 10 throw.
    /// </summary>
    public string AccessoryIndexToId(int accessoryIndex)
    {
        switch (accessoryIndex)
        {
            case 0:
                return null;
            case 1:
                return "hat_10_sombrero";
            case 2:
                return "hat_1_bowler";
            case 3:
                return "hat_3_ushanka";
            case 4:
                return "hat_4_motorcycle";
            case 5:
                return "hat_5";
            case 6:
                return "hat_6_glasses";
            case 7:
                return "hat_7_rap";
            case 8:
                return "hat_8_brain";
            case 9:
                return "hat_9_afro";
            case 10:
                return "hat_2_president";
                
            default:
                throw new ArgumentOutOfRangeException("accessoryIndex", accessoryIndex, null);
        }
    }
    
    /// <summary>
    /// The index must be valid for SkinManager.TrailsConfigs. Unlike accessories, index 0 is not
    /// special here.
    /// </summary>
    public string TrailIndexToId(int trailIndex)
    {
        return GameManager.Instance.SkinManager.TrailsConfigs[trailIndex].PlayFabId;
    }

    /// <summary>
    /// Index 0 gives an empty name rather than a catalog lookup on a null id.
    /// </summary>
    public string AccessoryIndexToName(int accessoryIndex)
    {
        if (accessoryIndex == 0)
        {
            return string.Empty;
        }
        return GetItemConfig(AccessoryIndexToId(accessoryIndex)).DisplayName;
    }

    public CatalogItem WinAnimToConfig(WinAnimation winAnim)
    {
        return GetItemConfig(WinAnimToId(winAnim));
    }

    public PlayerCharacterItem GetPlayerCharacterItem(string charId)
    {
        foreach (var playerCharacterItem in PlayerData.CharacterItems)
        {
            if (playerCharacterItem.ItemInstance.ItemId.Equals(charId))
            {
                return playerCharacterItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks only the skins attached to the character by AddInventoryItems, so it returns false
    /// whenever the character itself is not owned.
    /// </summary>
    public bool HaveCharacterSkin(string charId, string skinItemId)
    {
        var playerCharacterItem = GetPlayerCharacterItem(charId);
        if (playerCharacterItem == null)
        {
            return false;
        }
        
        foreach (var playerSkinItem in playerCharacterItem.Skins)
        {
            if (playerSkinItem.ItemInstance.ItemId.Equals(skinItemId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Index 0 (no accessory) always counts as owned. Any other index is mapped to its catalog id
    /// and looked for among owned hats.
    /// </summary>
    public bool HaveAccessory(int accessoryIndex)
    {
        if (accessoryIndex == 0)
        {
            return true;
        }
        
        var itemId = AccessoryIndexToId(accessoryIndex);
        foreach (var playerAccessoryItem in PlayerData.AccessoryItems)
        {
            if (playerAccessoryItem.ItemInstance.ItemId.Equals(itemId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Trail 0 counts as owned only if its configured item is in TrailItems.
    /// </summary>
    public bool HaveTrail(int trailIndex)
    {
        var trailId = TrailIndexToId(trailIndex);
        foreach (var playerTrailItem in PlayerData.TrailItems)
        {
            if (playerTrailItem.ItemInstance.ItemId.Equals(trailId))
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// AnimationItems holds all three animation classes. Callers pass catalog ids such as those
    /// from JumpAnimToId or WinAnimToId.
    /// </summary>
    public bool HaveAnimation(string animationId)
    {
        foreach (var playerAnimationItem in PlayerData.AnimationItems)
        {
            if (playerAnimationItem.ItemInstance.ItemId.Equals(animationId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the price listed under the "CN" currency key, cast to int, or 0 when the item has no
    /// price in that currency.
    /// </summary>
    public int GetItemCoinsPrice(CatalogItem itemConfig)
    {
        foreach (var pair in itemConfig.VirtualCurrencyPrices)
        {
            if (pair.Key.Equals("CN"))
            {
                return (int) pair.Value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Searches every class at once through AllItems. Unmatched skins never enter AllItems, so they
    /// are not found here.
    /// </summary>
    public bool HaveItem(string itemId)
    {
        foreach (var playerInventoryItem in PlayerData.AllItems)
        {
            if (playerInventoryItem.ItemInstance.ItemId.Equals(itemId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends without removing duplicates.
    /// </summary>
    public void AddNewItems(List<ItemInstance> items)
    {
        items.ForEach(instance => NewItems.Add(instance));
    }

    public List<ItemInstance> GetAndClearNewItemsByClass(string itemClass)
    {
        // Items with a null ItemClass never match and stay queued.
        var instances = NewItems.FindAll(instance => instance.ItemClass != null && instance.ItemClass.Equals(itemClass));
        // Builds a new list without the returned instances. Except also drops repeated entries
        // among the items that remain.
        NewItems = NewItems.Except(instances).ToList();
        return instances;
    }
    
}
