using UnityEngine;

/// <summary>
/// One line of a reward screen: what was won, how much, its name and icon.
/// </summary>
public class GameReward
{
    public RewardType Type;
    public int Amount;
    public string Name;
    public Sprite Icon;

    public int InitialAmaunt;
    public BoxRarity BoxRarity;
    public bool IsRewardContainer;
    public string ItemClass;

    public GameReward(RewardType type, int amount, string name, Sprite icon)
    {
        Type = type;
        Amount = amount;
        Name = name;
        Icon = icon;
    }
}
