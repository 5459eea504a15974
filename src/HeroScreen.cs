/*
 * Character selection screen. It shows the saved skin's character, cycles characters through
 * SkinManager, and updates the name, ultimate panel, lock and buy button or box view according to
 * ownership. Each character change builds a new PlayerSkin that carries over the other settings.
 * Leaving for the customization screen saves the skin only if the character is owned. Buying a
 * character or upgrading its ultimate deducts coins locally before calling PlayFab.
 */
using System;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeroScreen : AbstractScreen {
    
    public MainSceneUIController MainSceneUiController;
    public UICameraView UiCameraView;
    public MainMenuTopPanel MainMenuTopPanel;
    public CustomizationScreen CustomizationScreen;
    public EventSystem EventSystem;

    public PlayerController MainScreenPlayer;
    public UltimateDescriptionPanel UltimateDescriptionPanel;

    public CharacterLock Lock;
    public Button BuyCharButton;
    public Text BuyCharText;
    public GameObject BoxView;

    public Text[] CharName;

    /// <summary>
    /// ShowHero assigns the saved skin itself, but UpdateCharacter at once replaces it with a new
    /// PlayerSkin, so browsing never edits the saved object.
    /// </summary>
    private PlayerSkin _selectedSkin;

    public void ShowHero() {
        _selectedSkin = GameManager.Instance.PlayerManager.PlayerData.PlayerSkin;
        UpdateCharacter(_selectedSkin.Template);
        Show();
        UiCameraView.SetUiCamView();
        MainSceneUiController.UpdateState(MainSceneUIController.MainSceneUIState.HeroScreen);
    }

    public void ShowCustomizationScreen() {
        RestoreAvailableCharacter(()=>{
            CustomizationScreen.Show();
            Hide();
        });
    }

    /// <summary>
    /// nextAction always runs. An owned character is saved; otherwise ShowHero reloads the saved
    /// skin and reshows this screen first.
    /// </summary>
    public void RestoreAvailableCharacter(Action nextAction) {
        if (GameManager.Instance.PlayerManager.HaveCharacter(_selectedSkin.Template.Character)) {
            SaveHero();
            nextAction.Invoke();
        }
        else {
            ShowHero();
            nextAction.Invoke();
        }
    }

    private void UpdateCharName() {
        UpdateCharName(GameManager.Instance.PlayerManager.GetItemConfig(_selectedSkin.Template.PlayFabId).DisplayName);
    }

    /// <summary>
    /// The name is uppercased and written to every text field in CharName.
    /// </summary>
    private void UpdateCharName(string charName) {
        charName = charName.ToUpper();
        foreach (var textField in CharName) {
            textField.text = charName;
        }
    }

    private void UpdateCharacter(PlayerCharacterTemplate newCharacter) {
        // The texture index carries over only if the new template has it, e.g. index 3 on a
        // template without texture 3 becomes 0. All other settings are copied unchanged.
        _selectedSkin = new PlayerSkin(newCharacter, 
            newCharacter.HaveTexture(_selectedSkin.TextureIndex) ? _selectedSkin.TextureIndex : 0,
            _selectedSkin.ColorIndex,
            _selectedSkin.AccessoryIndex,
            _selectedSkin.TrailIndex,
            _selectedSkin.IdleAnimation,
            _selectedSkin.JumpAnimation,
            _selectedSkin.WinAnimation
        );
        var haveCharacter = GameManager.Instance.PlayerManager.HaveCharacter(newCharacter.Character);
        UltimateDescriptionPanel.UpdateUltimate(newCharacter, haveCharacter);
        UpdateCharName();
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        // Owned characters play the win animation, and locked ones stay idle.
        if (haveCharacter) {
            MainScreenPlayer.AnimationController.PlayWin();
        }
        else {
            MainScreenPlayer.AnimationController.PlayIdle();
        }
        UpdateLock(haveCharacter);
        UpdateBuyButton(haveCharacter, _selectedSkin.Template.PlayFabId);
        MainScreenPlayer.Body.DisableTrail();
    }

    /// <summary>
    /// Unowned characters show the coin price only when a purchasable char pack exists; otherwise
    /// BoxView is shown.
    /// </summary>
    private void UpdateBuyButton(bool haveCharacter, string charId) {
        if (haveCharacter) {
            BuyCharButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
        }
        else {
            var charPack = GameManager.Instance.PlayerManager.GetCharPack(charId);
            if (charPack != null && charPack.IsPurchasable()) {
                BuyCharText.text = charPack.CoinsPrice.ToString();
                BuyCharButton.gameObject.SetActive(true);
                BoxView.SetActive(false);
            }
            else {
                BuyCharButton.gameObject.SetActive(false);
                BoxView.SetActive(true);
            }
        }
    }

    private void UpdateLock(bool haveCharacter) {
        if (haveCharacter) {
            Lock.Hide();
        }
        else {
            Lock.Show();
        }
    }

    public void SelectPreviousCharacter() {
        var previousCharacter = GameManager.Instance.SkinManager.GetPreviousCharacter(_selectedSkin.Template);
        UpdateCharacter(previousCharacter);
    }

    public void SelectNextCharacter() {
        var nextCharacter = GameManager.Instance.SkinManager.GetNextCharacter(_selectedSkin.Template);
        UpdateCharacter(nextCharacter);
    }

    /// <summary>
    /// Upgrades to the current level plus one, e.g. level 2 looks up the config for level 3. The
    /// charge reason is tagged with "UltimateType_3". The local level is raised before the PlayFab
    /// call, and the panel is refreshed as owned.
    /// </summary>
    public void UpgradeUltimate() {
        var charItem = GameManager.Instance.PlayerManager.GetPlayerCharacterByItemId(_selectedSkin.Template.PlayFabId);
        var upgradeLevel = charItem.UltimateLevel + 1;
        var upgradeConfig = GameManager.Instance.LevelManager.GetUpgradeUltimateConfig(upgradeLevel);
        var haveEnough = GameManager.Instance.PlayerManager.HaveEnoughCurrency(CurrencyType.Coins, upgradeConfig.Price);

        if (haveEnough) {
            GameManager.Instance.PlayerManager.ChangeCurrency(CurrencyType.Coins, -upgradeConfig.Price, ReasonType.UltimateUpgrade,
                $"{_selectedSkin.Template.UltimateType}_{upgradeLevel}");
            SceneController.Instance.OnInventoryUpdated();
            AnalyticsHelper.SendEvent("ult_level_up", _selectedSkin.Template.UltimateType.ToString(),
                upgradeLevel.ToString());
            charItem.UltimateLevel++;
            GameManager.Instance.PlayFabManager.UpgradeUltimate(charItem.ItemInstance.ItemId);
            UltimateDescriptionPanel.UpdateUltimate(_selectedSkin.Template, true);
        }
        else {
            PlayNoEnoughCoinsAnimation(UltimateDescriptionPanel.UpgradeButton);
        }
    }

    private void PlayNoEnoughCoinsAnimation(Button sourceButton) {
        sourceButton.interactable = false;
        var buttonPosition = sourceButton.transform.localPosition;
        LeanTween.moveLocal(sourceButton.gameObject, new Vector3(buttonPosition.x + 10f, buttonPosition.y, buttonPosition.z),
                .1f)
            .setLoopPingPong(2)
            .setOnComplete(()=> {
                MainMenuTopPanel.CoinsPanel.PlayNoEnoughCurrencyAnimation();
                sourceButton.interactable = true;
            });
    }

    /// <summary>
    /// Coins are deducted and the inventory refreshed before the PlayFab purchase. The button stays
    /// disabled until a callback runs. Both callbacks rerun UpdateCharacter, so the lock and buy
    /// state follow the updated ownership.
    /// </summary>
    public void BuyHero() {
        var charPack = GameManager.Instance.PlayerManager.GetCharPack(_selectedSkin.Template.PlayFabId);
        var priceInCoins = charPack.CoinsPrice;
        var haveEnough = GameManager.Instance.PlayerManager.HaveEnoughCurrency(CurrencyType.Coins, priceInCoins);

        BuyCharButton.interactable = false;
        if (haveEnough) {
            GameManager.Instance.PlayerManager.ChangeCurrency(CurrencyType.Coins, -priceInCoins, ReasonType.PurchaseCharacter, _selectedSkin.Template.PlayFabId);
            SceneController.Instance.OnInventoryUpdated();
            GameManager.Instance.PlayFabManager.BuyCharacter(_selectedSkin.Template.PlayFabId, purchaseCharItems => {
                GameManager.Instance.PlayerManager.AddPurchasedCharacter(purchaseCharItems);
                BuyCharButton.interactable = true;
                UpdateCharacter(_selectedSkin.Template);
            }, () => {
                Debug.LogError("Can't purchase character");
                BuyCharButton.interactable = true;
                UpdateCharacter(_selectedSkin.Template);
            });
        }
        else {
            PlayNoEnoughCoinsAnimation(BuyCharButton);
        }
    }

    /// <summary>
    /// Writes the working skin to the player manager and then persists it.
    /// </summary>
    public void SaveHero() {
        var playerManager = GameManager.Instance.PlayerManager;
        playerManager.UpdatePlayerSkin(_selectedSkin);
        playerManager.SaveCurrentSkin();
    }
}
