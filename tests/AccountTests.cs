/*
 * Checks the account state the player manager holds after sign-in: how the inventory is sorted
 * into item classes, box rarity from the item and its currency_multiplier, the character rating
 * and league, and the ad allowance. The first four tests start the game with a one-second wait and
 * read Play.PlayerManager. The last parses cloud script JSON straight into BoxUnlockData,
 * BoxOpenData, PlayfabCloudScriptResponse and QuickPlayRewardsData without starting the game.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using Xunit;

public class AccountTests
{
    [Fact]
    public void InventoryIsSortedByItemClassAndSkinsJoinTheirCharacter()
    {
        Play.Run("wait 1\n");
        var data = Play.PlayerManager.PlayerData;

        // The new account has a single character, and its skin is listed under that character's
        // Skins.
        var roller = Assert.Single(data.CharacterItems);
        Assert.Equal("char_roller", roller.ItemInstance.ItemId);
        Assert.Equal("skin_roller_1", Assert.Single(roller.Skins).ItemInstance.ItemId);
        Assert.Equal(2, data.BoxItems.Count);
        Assert.Equal(new[] { "anim_move_default", "anim_victory_default" }, data.AnimationItems.Select(i => i.ItemInstance.ItemId));
        Assert.Equal("trail_default", Assert.Single(data.TrailItems).ItemInstance.ItemId);
        Assert.Empty(data.AccessoryItems);
        // Seven is the character, its skin, two boxes, two animations and the trail, so AllItems
        // also counts the skin that sits under its character.
        Assert.Equal(7, data.AllItems.Count);
        Assert.Equal("char_roller", data.PlayerSkin.Template.PlayFabId);
    }

    [Fact]
    public void BoxRarityComesFromTagsAndTheCurrencyMultiplier()
    {
        Play.Run("wait 1\n");
        var manager = Play.PlayerManager;
        // CustomData is null when no multiplier is given, so DefineBoxRarity meets both a missing
        // and a present currency_multiplier key.
        PlayerBoxItem Box(string id, string multiplier = null) => new PlayerBoxItem(new ItemInstance
        {
            ItemId = id,
            CustomData = multiplier == null ? null : new Dictionary<string, string> { { "currency_multiplier", multiplier } }
        });

        Assert.Equal(BoxRarity.Rare, manager.DefineBoxRarity(Box("box_rare", "2")));
        Assert.Equal(BoxRarity.Common, manager.DefineBoxRarity(Box("box_common")));
        Assert.Equal(BoxRarity.Common, manager.DefineBoxRarity(Box("box_common", "1")));
        // A common box with multiplier 1 stays Common but 1.5 makes it Enhanced, so the multiplier
        // counts as well as the ItemId.
        Assert.Equal(BoxRarity.Enhanced, manager.DefineBoxRarity(Box("box_common", "1.5")));
        Assert.Equal("Enhanced box", manager.GetBoxName(BoxRarity.Enhanced));
    }

    [Fact]
    public void RatingAveragesTheGamesOfThePeriodAndThePreviousOneAndPicksTheLeague()
    {
        Play.Run("wait 1\n");
        var manager = Play.PlayerManager;

        Assert.Equal(0, manager.GetCharacterRating("char_roller"));
        Assert.Equal("D", manager.GetCurrentCharacterLeague());
        manager.UpdateCharacterRating("char_roller", new CharacterMatchingData { CurrentRating = 60, CurrentOnlineCount = 2 });
        // A rating of 60 over 2 games gives 30 and league B, up from 0 and league D before any
        // update.
        Assert.Equal(30, manager.GetCharacterRating("char_roller"));
        Assert.Equal("B", manager.GetCurrentCharacterLeague());
        manager.UpdateCharacterRating("char_roller", new CharacterMatchingData { CurrentRating = 40, CurrentOnlineCount = 1, PreviousRating = 350 });
        // The previous period's 350 joins the sum and counts as ten games: (40 + 350) / (1 + 10)
        // is 390 / 11 = 35 in integer division, and the league rises to A.
        Assert.Equal((40 + 350) / (1 + 10), manager.GetCharacterRating("char_roller"));
        Assert.Equal("A", manager.GetCurrentCharacterLeague());
    }

    [Fact]
    public void AdsRunOutAfterTheConfiguredAmountUntilTheTimerPasses()
    {
        Play.Run("wait 1\n");
        var manager = Play.PlayerManager;
        var ads = manager.PlayerData.AdsData;
        ads.RemainsCounter = 1;

        Assert.True(manager.CanViewAds());
        manager.OnShowAds();
        // With one ad left, a view brings the counter to 0 and still allows another view.
        Assert.Equal(0, ads.RemainsCounter);
        Assert.True(manager.CanViewAds());
        manager.OnShowAds();
        // A view with none left refills the counter to 2 and sets SkipTime at least 599 seconds
        // past the server time.
        Assert.Equal(2, ads.RemainsCounter);
        Assert.True(ads.SkipTime >= GameManager.Instance.PlayFabManager.GetServerTimeSeconds() + 599);
        ads.RemainsCounter = 0;
        // Zero left while SkipTime is still ahead makes CanViewAds refuse.
        Assert.False(manager.CanViewAds());
    }

    [Fact]
    public void CloudScriptAnswersParse()
    {
        var unlock = new BoxUnlockData(PlayFabSimpleJson.DeserializeObject<JsonObject>("{\"server_time\":100,\"unlock_time\":160}"));
        // The server_time and unlock_time fields map unchanged to ServerTime and UnlockTime.
        Assert.Equal((100, 160), (unlock.ServerTime, unlock.UnlockTime));

        var open = new BoxOpenData(PlayFabSimpleJson.DeserializeObject<JsonObject>(
            "{\"GrantedItems\":[{\"ItemId\":\"hat_5\",\"ItemInstanceId\":\"A1\",\"ItemClass\":\"hat\",\"CustomData\":{\"k\":\"v\"}}],\"VirtualCurrency\":{\"CN\":35}}"));
        var item = Assert.Single(open.GrantedItems);
        Assert.Equal(("hat_5", "A1", "hat", "v"), (item.ItemId, item.ItemInstanceId, item.ItemClass, item.CustomData["k"]));
        Assert.Equal(35, open.VirtualCurrency["CN"]);

        var response = new PlayfabCloudScriptResponse(PlayFabSimpleJson.DeserializeObject<JsonObject>(
            "{\"result\":{\"box_points\":3,\"box_points_price\":4,\"box\":{\"ItemId\":\"box_common\",\"ItemInstanceId\":\"B2\",\"ItemClass\":\"box\"},\"rating\":{\"charId\":\"char_roller\",\"currRating\":40,\"count\":1,\"prevRating\":0}}}"));
        Assert.Null(response.Error);
        var rewards = new QuickPlayRewardsData(response.Result, 7);
        // CollectedCoins is the 7 passed to the constructor, not a JSON field; box points, their
        // price and the box's instance id come from the result object.
        Assert.Equal((7, 3, 4, "B2"), (rewards.CollectedCoins, rewards.BoxPointsReward, rewards.BoxPointsPrice, rewards.BoxReward.ItemInstanceId));
        // The rating object's currRating and count map to CurrentRating and CurrentOnlineCount.
        Assert.Equal((40, 1), (rewards.ResultRating.CurrentRating, rewards.ResultRating.CurrentOnlineCount));

        var refused = new PlayfabCloudScriptResponse(PlayFabSimpleJson.DeserializeObject<JsonObject>("{\"error\":{\"code\":\"BoxNotReady\"}}"));
        // An error object gives an Error whose ErrorCode is its code, and a result with no box
        // gives a null BoxReward.
        Assert.Equal("BoxNotReady", refused.Error.ErrorCode);
        Assert.Null(new QuickPlayRewardsData(PlayFabSimpleJson.DeserializeObject<JsonObject>("{\"box_points\":0,\"box_points_price\":0}"), 0).BoxReward);
    }
}
