/*
 * Drives the customization menu, where the player browses skin textures, accessories, jump and win
 * animations and trails for the current character and previews each choice on the menu character.
 * Edits go to a cloned working skin, which is saved only when the previewed item is owned. Each
 * Show* method applies that skin, records the previewed item id and refreshes the lock, buy button
 * and box view. Changing slot first runs RestoreAvailableItem, which either saves the working skin
 * or reverts it to the saved one. Show must run before Hide, because Hide walks the tab list that
 * TryInit builds.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomizationScreen : AbstractScreen {
    /// <summary>
    /// Static handle assigned in Awake, so it is only usable after this component has awoken.
    /// </summary>
    public static CustomizationScreen Instance;
    
    public MainSceneUIController MainSceneUiController;
    public PlayerController MainScreenPlayer;
    public MainMenuTopPanel MainMenuTopPanel;
    public EventSystem EventSystem;

    public CustomizerMainTab CharacterTab;
    public CustomizerMainTab AnimationsTab;

    public Transform SubtabsContainer;

    public Color ActiveTabTextColor;
    public Color InactiveTabTextColor;
    public CharacterLock Lock;
    public Text ItemName;
    public Button BuyButton;
    public Text BuyText;
    public GameObject BoxView;

    public GameObject TrailsHolder;
    public Transform TrailsContainer;

    public Trail Trail;

    /// <summary>
    /// Built by TryInit on the first Show and null before that.
    /// </summary>
    private List<CustomizerMainTab> _allMainTabs;

    /// <summary>
    /// Set only by OnCustomizationSlotSelected and read by OnPrevious and OnNext; until a slot is
    /// selected it holds the enum's default value.
    /// </summary>
    private CustomizationSlotType _activeSlotType;

    /// <summary>
    /// Working copy of the saved player skin; changes reach the player manager only through
    /// SaveHero.
    /// </summary>
    private PlayerSkin _selectedSkin;
    private bool _inited;
    /// <summary>
    /// Item id of what is currently previewed, or null when an accessory index maps to no id;
    /// RestoreAvailableItem and BuyActiveItem act on it.
    /// </summary>
    private string _selectedItemId;

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Guarded by _inited so the tab list is built once, however many times the screen is shown.
    /// </summary>
    private void TryInit() {
        if (_inited) {
            return;
        }

        _inited = true;
        _allMainTabs = new List<CustomizerMainTab>();
        _allMainTabs.Add(CharacterTab);
        _allMainTabs.Add(AnimationsTab);
    }

    public override void Show() {
        TryInit();
        // A clone is used so browsing never changes the saved skin until SaveHero runs.
        _selectedSkin = GameManager.Instance.PlayerManager.PlayerData.PlayerSkin.Clone();
        base.Show();
        MainSceneUiController.UpdateState(MainSceneUIController.MainSceneUIState.CustomizationScreen);
        SelectCharacterMainTab();
    }

    public override void Hide() {
        foreach (var tab in _allMainTabs)
        {
            tab.Hide();
        }
        base.Hide();
    }

    public void SelectCharacterMainTab() {
        SelectMainTab(CharacterTab);
    }

    public void SelectAnimationMainTab() {
        SelectMainTab(AnimationsTab);
    }

    /// <summary>
    /// Shows only the chosen tab in the active color; moving it and then SubtabsContainer to last
    /// sibling draws the chosen tab over the others and the subtabs over the chosen tab.
    /// </summary>
    private void SelectMainTab(CustomizerMainTab tabToSelect) {
        foreach (var tab in _allMainTabs) {
            if (tab == tabToSelect) {
                tab.Show();
                tab.Caption.color = ActiveTabTextColor;
                tab.transform.SetAsLastSibling();
                SubtabsContainer.SetAsLastSibling();
            }
            else {
                tab.Hide();
                tab.Caption.color = InactiveTabTextColor;
            }
        }
    }

    /// <summary>
    /// The previous preview is kept or rolled back before the new slot is shown, so leaving a slot
    /// never leaves an unowned item on the saved skin.
    /// </summary>
    public void OnCustomizationSlotSelected(CustomizationSlotType slotType) {
        RestoreAvailableItem(()=>{
            _activeSlotType = slotType;
            switch (slotType) {
                case CustomizationSlotType.Skin:
                    ShowSkin();
                    MainScreenPlayer.AnimationController.PlayIdle();
                    break;
                case CustomizationSlotType.Accessory:
                    ShowAccessory();
                    MainScreenPlayer.AnimationController.PlayIdle();
                    break;
                case CustomizationSlotType.JumpAnim:
                    ShowJumpAnimation();
                    break;
                case CustomizationSlotType.WinAnim:
                    ShowWinAnimation();
                    break;
                case CustomizationSlotType.Trail:
                    ShowTrail();
                    break;
                default:
                    MainScreenPlayer.AnimationController.PlayIdle();
                    break;
            }
            // The trail preview holder is visible only while the Trail slot is active.
            if (slotType != CustomizationSlotType.Trail) {
                HideTrail();
            }
            // The body's own trail is switched off in every slot; trails are previewed separately
            // under TrailsHolder.
            MainScreenPlayer.Body.DisableTrail();
        });
    }

    /// <summary>
    /// Steps back one item and wraps to the end, e.g. TextureIndex 0 gives -1, which HaveTexture
    /// rejects, so the index becomes Skins.Length - 1; animations step through Prev(). Any slot
    /// type not listed throws.
    /// </summary>
    public void OnPrevious() {
        switch (_activeSlotType) {
            case CustomizationSlotType.Skin:
                int newSkinIndex = _selectedSkin.TextureIndex - 1;
                if (!_selectedSkin.Template.HaveTexture(newSkinIndex)) {
                    newSkinIndex = _selectedSkin.Template.Skins.Length - 1;
                }
                _selectedSkin.TextureIndex = newSkinIndex;
                ShowSkin();
                break;
            case CustomizationSlotType.Accessory:
                int newAccessoryIndex = _selectedSkin.AccessoryIndex - 1;
                // The character enum value doubles as the index into Body.Characters.
                var characterIndex = (int) _selectedSkin.Template.Character;
                if (!MainScreenPlayer.Body.HaveAccessory(characterIndex, newAccessoryIndex)) {
                    newAccessoryIndex = MainScreenPlayer.Body.Characters[characterIndex].CharacterAccessories.Length - 1;
                }
                _selectedSkin.AccessoryIndex = newAccessoryIndex;
                ShowAccessory();
                break;
            case CustomizationSlotType.JumpAnim:
                _selectedSkin.JumpAnimation = _selectedSkin.JumpAnimation.Prev();
                ShowJumpAnimation();
                break;
            case CustomizationSlotType.WinAnim:
                _selectedSkin.WinAnimation = _selectedSkin.WinAnimation.Prev();
                ShowWinAnimation();
                break;
            case CustomizationSlotType.Trail:
                int newTrailIndex = _selectedSkin.TrailIndex - 1;
                // With 4 trail configs, index 0 gives -1 and wraps to 3.
                if (newTrailIndex < 0) {
                    newTrailIndex = GameManager.Instance.SkinManager.TrailsConfigs.Length - 1;
                }
                _selectedSkin.TrailIndex = newTrailIndex;
                ShowTrail();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        MainScreenPlayer.Body.DisableTrail();
    }

    /// <summary>
    /// Mirror of OnPrevious: steps forward and wraps to 0 when the next index is not valid.
    /// </summary>
    public void OnNext() {
        switch (_activeSlotType) {
            case CustomizationSlotType.Skin:
                int newSkinIndex = _selectedSkin.TextureIndex + 1;
                if (!_selectedSkin.Template.HaveTexture(newSkinIndex)) {
                    newSkinIndex = 0;
                }
                _selectedSkin.TextureIndex = newSkinIndex;
                ShowSkin();
                break;
            case CustomizationSlotType.Accessory:
                int newAccessoryIndex = _selectedSkin.AccessoryIndex + 1;
                var characterIndex = (int) _selectedSkin.Template.Character;
                if (!MainScreenPlayer.Body.HaveAccessory(characterIndex, newAccessoryIndex)) {
                    newAccessoryIndex = 0;
                }
                _selectedSkin.AccessoryIndex = newAccessoryIndex;
                ShowAccessory();
                break;
            case CustomizationSlotType.JumpAnim:
                _selectedSkin.JumpAnimation = _selectedSkin.JumpAnimation.Next();
                ShowJumpAnimation();
                break;
            case CustomizationSlotType.WinAnim:
                _selectedSkin.WinAnimation = _selectedSkin.WinAnimation.Next();
                ShowWinAnimation();
                break;
            case CustomizationSlotType.Trail:
                int newTrailIndex = _selectedSkin.TrailIndex + 1;
                // With 4 trail configs, index 3 gives 4, which is above 3, so it wraps to 0.
                if (newTrailIndex > GameManager.Instance.SkinManager.TrailsConfigs.Length - 1) {
                    newTrailIndex = 0;
                }
                _selectedSkin.TrailIndex = newTrailIndex;
                ShowTrail();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        MainScreenPlayer.Body.DisableTrail();
    }

    /// <summary>
    /// Ownership of a skin is checked by both the character's item id and the texture's item id.
    /// </summary>
    private void ShowSkin() {
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        var skinId = _selectedSkin.Template.Skins[_selectedSkin.TextureIndex].PlayFabId;
        _selectedItemId = skinId;
        ItemName.text = GameManager.Instance.PlayerManager.GetItemConfig(skinId).DisplayName;
        UpdateSkinAvailable(_selectedSkin.Template.PlayFabId, skinId);
    }

    private void ShowJumpAnimation() {
        var jumpAnimConfig = GameManager.Instance.PlayerManager.JumpAnimToConfig(_selectedSkin.JumpAnimation);
        ItemName.text = jumpAnimConfig.DisplayName;
        _selectedItemId = jumpAnimConfig.ItemId;
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        MainScreenPlayer.AnimationController.PlayJump(_selectedSkin.JumpAnimation);
        UpdateAnimationAvailable(jumpAnimConfig.ItemId);
    }

    private void ShowWinAnimation() {
        var winAnimConfig = GameManager.Instance.PlayerManager.WinAnimToConfig(_selectedSkin.WinAnimation);
        ItemName.text = winAnimConfig.DisplayName;
        _selectedItemId = winAnimConfig.ItemId;
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        MainScreenPlayer.AnimationController.PlayWin();
        UpdateAnimationAvailable(winAnimConfig.ItemId);
    }

    private void ShowAccessory() {
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        // The null case is handled here: the name is blanked and _selectedItemId becomes null.
        // UpdateBuyButton then hides the purchase UI, and RestoreAvailableItem saves without
        // checking ownership.
        var accessoryId = GameManager.Instance.PlayerManager.AccessoryIndexToId(_selectedSkin.AccessoryIndex);
        if (accessoryId != null) {
            ItemName.text = GameManager.Instance.PlayerManager.GetItemConfig(accessoryId).DisplayName;
        }
        else {
            ItemName.text = string.Empty;
        }
        _selectedItemId = accessoryId;
        UpdateAccessoryAvailable(_selectedSkin.AccessoryIndex);
    }

    private void UpdateLock(bool haveItem) {
        if (haveItem) {
            Lock.Hide();
        }
        else {
            Lock.Show();
        }
    }

    /// <summary>
    /// Owned items and null ids show neither control. Otherwise a coin price above 0 shows the buy
    /// button with that price, and a price of 0 or less shows BoxView instead.
    /// </summary>
    private void UpdateBuyButton(bool haveItem, string itemId) {
        if (haveItem || itemId == null) {
            BuyButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
        }
        else {
            var item = GameManager.Instance.PlayerManager.GetItemConfig(itemId);
            var priceInCoins = GameManager.Instance.PlayerManager.GetItemCoinsPrice(item);
            if (priceInCoins > 0) {
                BuyText.text = priceInCoins.ToString();
                BuyButton.gameObject.SetActive(true);
                BoxView.SetActive(false);
            }
            else {
                BuyButton.gameObject.SetActive(false);
                BoxView.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Owned accessories hide the lock and all purchase UI; unowned ones show the lock and let
    /// UpdateBuyButton choose between the buy button and BoxView.
    /// </summary>
    private void UpdateAccessoryAvailable(int accessoryIndex) {
        var haveItem = GameManager.Instance.PlayerManager.HaveAccessory(accessoryIndex);
        if (haveItem) {
            BuyButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
            UpdateLock(true);
            UpdateBuyButton(true, GameManager.Instance.PlayerManager.AccessoryIndexToId(accessoryIndex));
        }
        else {
            UpdateLock(false);
            UpdateBuyButton(false, GameManager.Instance.PlayerManager.AccessoryIndexToId(accessoryIndex));
        }
    }

    /// <summary>
    /// Same pattern as accessories, keyed by trail index.
    /// </summary>
    private void UpdateTrailAvailable(int trailIndex) {
        var haveItem = GameManager.Instance.PlayerManager.HaveTrail(trailIndex);
        if (haveItem) {
            BuyButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
            UpdateLock(true);
            UpdateBuyButton(true, GameManager.Instance.PlayerManager.TrailIndexToId(trailIndex));
        }
        else {
            UpdateLock(false);
            UpdateBuyButton(false, GameManager.Instance.PlayerManager.TrailIndexToId(trailIndex));
        }
    }

    /// <summary>
    /// Same pattern, with ownership checked by character id and skin id and the skin id used for
    /// pricing.
    /// </summary>
    private void UpdateSkinAvailable(string charId, string skinId) {
        var haveItem = GameManager.Instance.PlayerManager.HaveCharacterSkin(charId, skinId);
        if (haveItem) {
            BuyButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
            UpdateLock(true);
            UpdateBuyButton(true, skinId);
        }
        else {
            UpdateLock(false);
            UpdateBuyButton(false, skinId);
        }
    }

    /// <summary>
    /// Same pattern for jump and win animations, keyed by item id.
    /// </summary>
    private void UpdateAnimationAvailable(string animationId) {
        var haveItem = GameManager.Instance.PlayerManager.HaveAnimation(animationId);
        if (haveItem) {
            BuyButton.gameObject.SetActive(false);
            BoxView.SetActive(false);
            UpdateLock(true);
            UpdateBuyButton(true, animationId);
        }
        else {
            UpdateLock(false);
            UpdateBuyButton(false, animationId);
        }
    }

    /// <summary>
    /// Coins are deducted and the inventory UI refreshed before the server purchase. The button
    /// stays disabled until a callback runs. Both callbacks reselect the active slot, which reruns
    /// RestoreAvailableItem and the preview, so the lock and buy state reflect the new ownership.
    /// </summary>
    public void BuyActiveItem() {
        var item = GameManager.Instance.PlayerManager.GetItemConfig(_selectedItemId);
        var priceInCoins = GameManager.Instance.PlayerManager.GetItemCoinsPrice(item);
        var haveEnough = GameManager.Instance.PlayerManager.HaveEnoughCurrency(CurrencyType.Coins, priceInCoins);
        BuyButton.interactable = false;
        if (haveEnough) {
            GameManager.Instance.PlayerManager.ChangeCurrency(CurrencyType.Coins, -priceInCoins, ReasonType.PurchaseCustomizationItem, item.ItemId);
            SceneController.Instance.OnInventoryUpdated();
            GameManager.Instance.PlayFabManager.BuyCustomizationItem(item.ItemId, purchasedItems => {
                GameManager.Instance.PlayerManager.AddPurchasedCustomizationItem(purchasedItems);
                BuyButton.interactable = true;
                OnCustomizationSlotSelected(_activeSlotType);
            }, () => {
                Debug.LogError("Can't purchase item");
                BuyButton.interactable = true;
                OnCustomizationSlotSelected(_activeSlotType);
            });
        }
        else {
            // The button was already disabled above; the animation re-enables it when it finishes.
            PlayNoEnoughCoinsAnimation(BuyButton);
        }
    }

    /// <summary>
    /// Shakes the button 10 units to the right and back, using 0.1 s ping-pong loops. It then plays
    /// the coin panel's warning animation and re-enables the button.
    /// </summary>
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
    /// nextAction always runs. A null or owned item saves the working skin first, and an unowned
    /// one discards it.
    /// </summary>
    public void RestoreAvailableItem(Action nextAction) {
        if (_selectedItemId == null) {
            SaveHero();
            nextAction.Invoke();
            return;
        }
        var haveItem = GameManager.Instance.PlayerManager.HaveItem(_selectedItemId);
        if (haveItem) {
            SaveHero();
            nextAction.Invoke();
        }
        else {
            // Reverts to a fresh clone of the saved skin and reapplies it to the body, discarding
            // unowned previews.
            _selectedSkin = GameManager.Instance.PlayerManager.PlayerData.PlayerSkin.Clone();
            GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
            nextAction.Invoke();
        }
    }

    /// <summary>
    /// Destroys any previous preview trail before creating the new one, so at most one preview
    /// trail exists under TrailsContainer. The trail is painted with the character template and
    /// color index and centered at the container's origin.
    /// </summary>
    public void ShowTrail() {
        var skinManager = GameManager.Instance.SkinManager;
        skinManager.UpdateBodySkin(MainScreenPlayer.Body, _selectedSkin);
        _selectedItemId = GameManager.Instance.PlayerManager.TrailIndexToId(_selectedSkin.TrailIndex);
        UpdateTrailAvailable(_selectedSkin.TrailIndex);

        if (Trail != null) {
            Destroy(Trail.gameObject);
        }
        var trailConfig = skinManager.FindTrailConfigByIndex(_selectedSkin.TrailIndex);
        Trail = skinManager.InstantiateTrail(trailConfig, TrailsContainer);
        skinManager.PaintTrail(Trail, trailConfig, _selectedSkin.Template, _selectedSkin.ColorIndex);
        Trail.transform.localPosition = Vector3.zero;
        TrailsHolder.gameObject.SetActive(true);
        ItemName.text = GameManager.Instance.PlayerManager.GetItemConfig(_selectedItemId).DisplayName;
    }

    public void HideTrail() {
        TrailsHolder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pushes the working skin into the player manager and then persists it; the order matters
    /// because SaveCurrentSkin saves what UpdatePlayerSkin just set.
    /// </summary>
    public void SaveHero() {
        var playerManager = GameManager.Instance.PlayerManager;
        playerManager.UpdatePlayerSkin(_selectedSkin);
        playerManager.SaveCurrentSkin();
    }
}
