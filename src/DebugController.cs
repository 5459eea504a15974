/*
 * Debug info screen. Each time it is shown, it rebuilds the texts for the app version and the
 * current character's league, display name and rating, then shows the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugController : AbstractScreen
{
#pragma warning disable 0649
    public GameObject InfoPanel;
    public Text AplicationVersion;
    public Text League;
#pragma warning restore 0649

    public override void Show()
    {
        AplicationVersion.text = "Game version: " + Application.version;
        
        var playerManager = GameManager.Instance.PlayerManager;
        // The name and rating are looked up by the equipped skin's PlayFab item id, so they follow
        // the current character.
        var characterId = playerManager.PlayerData.PlayerSkin.Template.PlayFabId;
        var characterName = playerManager.GetItemConfig(characterId).DisplayName;

        League.text = "League: " + playerManager.GetCurrentCharacterLeague() + " ( char: " + characterName + ", rating: " + playerManager.GetCharacterRating(characterId) + ")";

        InfoPanel.SetActive(true);
    }

    public override void Hide()
    {
        InfoPanel.SetActive(false);
    }
}
