/*
 * Shows the rewards of a race or a box. SetupRewards stores them and marks the screen ready;
 * StartShowRewards fills a view per reward, plays its sound, and Continue hides the screen, shows
 * the new currencies and runs the action given to StartShowRewards.
 */
using System;
using System.Collections.Generic;

public class RewardScreen : AbstractScreen
{
    public AbstractRewardView[] RewardViews;

    internal bool ReadyToShow;

    private List<GameReward> _rewards = new List<GameReward>();
    private Action _postAction;

    public void SetupRewards(List<GameReward> rewards)
    {
        _rewards = rewards;
        ReadyToShow = true;
    }

    public void StartShowRewards(Action postAction)
    {
        _postAction = postAction;
        Show();
        for (var i = 0; i < RewardViews.Length; i++)
        {
            if (i >= _rewards.Count)
            {
                RewardViews[i].Hide();
                continue;
            }

            var reward = _rewards[i];
            var view = RewardViews[i];
            view.NameText.text = reward.Name;
            view.AmountText.text = "x" + reward.Amount;
            view.IconImage.sprite = reward.Icon;
            view.Show(reward);
            PlayRewardSound(reward);
        }
    }

    private void PlayRewardSound(GameReward reward)
    {
        var audioManager = GameManager.Instance.AudioManager;
        switch (reward.Type)
        {
            case RewardType.Coins:
                audioManager.PlayResultCoin();
                break;
            case RewardType.BoxPoints:
                audioManager.PlayBoxProgress();
                break;
            case RewardType.Box:
                audioManager.PlayBoxGet();
                break;
            case RewardType.Item:
                audioManager.PlayBoxOpen();
                break;
        }
    }

    public void Continue()
    {
        Hide();
        ReadyToShow = false;
        SceneController.Instance.OnInventoryUpdated();
        var postAction = _postAction;
        _postAction = null;
        if (postAction != null)
        {
            postAction();
        }
    }
}
