/*
 * Describes a character's ultimate on the hero screen: name, level, duration and, for an owned
 * character below the top level, the upgrade button with its price.
 */
using UnityEngine;
using UnityEngine.UI;

public class UltimateDescriptionPanel : MonoBehaviour
{
    public Text Name;
    public Text Description;
    public Text Level;
    public Text Duration;
    public Image Icon;
    public Button UpgradeButton;
    public Text UpgradePrice;

    /// <summary>
    /// haveCharacter picks the source: an unowned template shows level 1 with the base effect,
    /// while an owned one reads its level and duration from the player's item.
    /// </summary>
    public void UpdateUltimate(PlayerCharacterTemplate template, bool haveCharacter)
    {
        var playerManager = GameManager.Instance.PlayerManager;
        var ultimateData = playerManager.GetUltimateConfig(template.UltimateType);
        Name.text = ultimateData.Name;
        Description.text = ultimateData.Description;
        Icon.sprite = ultimateData.Icon;

        if (!haveCharacter)
        {
            Level.text = "Level 1";
            Duration.text = playerManager.GetrUltimateBaseEffectConfig(template.UltimateType).Duration + " s";
            // An unowned character cannot be upgraded, so the button is hidden and the early
            // return skips the owned-item lookup.
            UpgradeButton.gameObject.SetActive(false);
            return;
        }

        var characterItem = playerManager.GetPlayerCharacterByItemId(template.PlayFabId);
        Level.text = "Level " + characterItem.UltimateLevel;
        Duration.text = playerManager.GetCharacterUltimateEffectConfig(template.UltimateType, characterItem).Duration + " s";

        // Asks for the next level's upgrade; when LevelManager gives null, the button is hidden
        // and the price text is left as it was.
        var upgradeConfig = GameManager.Instance.LevelManager.GetUpgradeUltimateConfig(characterItem.UltimateLevel + 1);
        UpgradeButton.gameObject.SetActive(upgradeConfig != null);
        if (upgradeConfig != null)
        {
            UpgradePrice.text = upgradeConfig.Price.ToString();
        }
    }
}
