/*
 * One reward on the reward screen: the screen fills its name, amount and icon, and the view shows
 * itself in its own way.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractRewardView : MonoBehaviour
{
    public Text NameText;
    public Text AmountText;
    public Image IconImage;

    public abstract void Show(GameReward reward);

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
