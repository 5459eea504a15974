/*
 * Turns reward data into player changes and a list of rewards for the reward screen. Each add
 * method first changes currencies or inventory through PlayerManager, then builds GameReward
 * entries in display order and passes them to RewardScreen.SetupRewards. Box rewards also switch
 * the main UI to the reward screen and start showing it once the screen reports ReadyToShow,
 * passing a callback that shows the start screen again.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using Random = UnityEngine.Random;

public class RewardsManager : MonoBehaviour
{
    public void Init()
    {
    }

    public void AddQuickPlayRewards(QuickPlayRewardsData quickPlayRewardsData)
    {
        var playerManager = GameManager.Instance.PlayerManager;
        var rewards = new List<GameReward>();
        
        print("AddQuickPlayRewards: " + quickPlayRewardsData);
        
        // Each reward kind is applied and listed only when present: positive coin or box point
        // amounts, or a non-null box.
        if (quickPlayRewardsData.CollectedCoins > 0)
        {
            playerManager.ChangeCurrency(CurrencyType.Coins, quickPlayRewardsData.CollectedCoins, ReasonType.LevelReward, "QuickPlayCoins");
            var coinsName = playerManager.GetCurrencyName(CurrencyType.Coins);
            var coinsReward = new GameReward(RewardType.Coins, quickPlayRewardsData.CollectedCoins, coinsName, 
                playerManager.GetCurrencyConfig(CurrencyType.Coins).Icon);
            rewards.Add(coinsReward);
        }
        if (quickPlayRewardsData.BoxPointsReward > 0)
        {
            var initialBoxPoints = playerManager.GetCurrency(CurrencyType.BoxPoints).Amount;
            // The wallet changes by the reward minus the price, while the screen shows the gross
            // reward starting from the balance before the change. Example: reward 30, price 10 and
            // balance 50 add 20 and show 30 starting from 50.
            playerManager.ChangeCurrency(CurrencyType.BoxPoints, quickPlayRewardsData.BoxPointsReward- quickPlayRewardsData.BoxPointsPrice, ReasonType.LevelReward, "QuickPlayBoxPoints");
            var boxPointsName = playerManager.GetCurrencyName(CurrencyType.BoxPoints);
            var boxPointsReward = new GameReward(RewardType.BoxPoints, quickPlayRewardsData.BoxPointsReward, boxPointsName, 
                playerManager.GetCurrencyConfig(CurrencyType.BoxPoints).Icon);
            boxPointsReward.InitialAmaunt = initialBoxPoints;
            rewards.Add(boxPointsReward);
        }
        if (quickPlayRewardsData.BoxReward != null)
        {
            // The box is recorded both as a new item and in inventory, and its rarity is looked up
            // from the player's box with the same instance id.
            var boxItems = new List<ItemInstance>();
            boxItems.Add(quickPlayRewardsData.BoxReward);
            playerManager.AddNewItems(boxItems);
            playerManager.AddInventoryItems(boxItems, "QuickPlayBox");
            var boxName = playerManager.GetItemName(quickPlayRewardsData.BoxReward.ItemId, quickPlayRewardsData.BoxReward.ItemInstanceId);
            var boxReward = new GameReward(RewardType.Box, 1, boxName, playerManager.GetItemIcon(quickPlayRewardsData.BoxReward.ItemId));
            boxReward.BoxRarity = GameManager.Instance.PlayerManager.DefineBoxRarity(GameManager.Instance.PlayerManager.GetPlayerBoxByInstanceId(quickPlayRewardsData.BoxReward.ItemInstanceId));
            rewards.Add(boxReward);
            // For box rewards, the starting amount shown is the box point limit.
            boxReward.InitialAmaunt = playerManager.BoxPointsLimit;
            
            AnalyticsHelper.SendEvent("box_achieved", "id", quickPlayRewardsData.BoxReward.ItemInstanceId);
        }

        SceneController.Instance.RewardScreen.SetupRewards(rewards);
    }

    /// <summary>
    /// The box itself is listed first as an unnamed container. Each granted currency follows once
    /// it has been applied, then each granted item after all items have been added to inventory.
    /// </summary>
    public void AddBoxRewards(PlayerBoxItem box, BoxOpenData boxOpenData)
    {
        var playerManager = GameManager.Instance.PlayerManager;
        var rewards = new List<GameReward>();
        var boxReward = new GameReward(RewardType.Box, 1, string.Empty, 
            playerManager.GetItemIcon(box.ItemInstance.ItemId));
        boxReward.IsRewardContainer = true;
        boxReward.BoxRarity = box.Rarity;
        rewards.Add(boxReward);
        
        var virtualCurency = boxOpenData.VirtualCurrency;
        foreach (var reward in virtualCurency)
        {
            var currencyConfig = playerManager.GetCurrencyConfigByCode(reward.Key);
            playerManager.ChangeCurrency(currencyConfig.Type, reward.Value, ReasonType.BoxReward,
                box.ItemInstance.ItemId);
            var gameReward = new GameReward(GetRewardType(currencyConfig.Type), reward.Value, 
                currencyConfig.DisplayName, playerManager.GetCurrencyConfigByCode(currencyConfig.Code).Icon);
            rewards.Add(gameReward);
        }

        var grantedItems = boxOpenData.GrantedItems;
        
        playerManager.AddInventoryItems(grantedItems , "Box");

        foreach (var grantedItem in grantedItems)
        {
            var itemConfig = playerManager.GetItemConfig(grantedItem.ItemId);
            var gameReward = new GameReward(RewardType.Item, 1, itemConfig.DisplayName, playerManager.GetItemIcon(grantedItem.ItemId));
            gameReward.ItemClass = itemConfig.ItemClass;
            rewards.Add(gameReward);
        }
        
        SceneController.Instance.RewardScreen.SetupRewards(rewards);
        MainSceneUIController.Instance.StartScreen.Hide();
        MainSceneUIController.Instance.UpdateState(MainSceneUIController.MainSceneUIState.RewardScreen);
        // The start screen stays hidden until the reward screen runs this callback.
        ShowRewardsScreenWhenReady(() =>
        {
            MainSceneUIController.Instance.StartScreen.Show();
        });
    }

    /// <summary>
    /// Shows at once if the reward screen is ready; otherwise a coroutine waits for it before
    /// starting.
    /// </summary>
    public void ShowRewardsScreenWhenReady(System.Action postAction)
    {
        var rewardScreen = SceneController.Instance.RewardScreen;
        if (rewardScreen.ReadyToShow)
        {
            rewardScreen.StartShowRewards(postAction);
        }
        else
        {
            StartCoroutine(WaitWorRewardsSet(postAction));
        }
    }

    /// <summary>
    /// WaitUntil checks ReadyToShow each frame until it becomes true.
    /// </summary>
    private IEnumerator WaitWorRewardsSet(System.Action postAction)
    {
        yield return new WaitUntil(() => SceneController.Instance.RewardScreen.ReadyToShow);
        
        SceneController.Instance.RewardScreen.StartShowRewards(postAction);
    }
    
    /// <summary>
    /// Only BoxPoints and Coins have reward types; any other currency throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public RewardType GetRewardType(CurrencyType currencyType)
    {
        switch (currencyType)
        {
            case CurrencyType.BoxPoints:
                return RewardType.BoxPoints;
            case CurrencyType.Coins:
                return RewardType.Coins;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(currencyType), currencyType, null);
        }
    }
}
