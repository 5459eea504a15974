/*
 * Reward view that activates its object and ignores the reward it gets.
 */
using UnityEngine;

public class ItemRewardView : AbstractRewardView {

    public override void Show(GameReward reward) {
        gameObject.SetActive(true);
    }
}
