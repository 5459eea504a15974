/*
 * Routes a tap on the back button to the move that fits the menu's current screen: Start opens
 * Settings, Settings returns to Start, Customization steps back to Hero and Hero steps back to
 * Start. The Hero and Customization moves first restore a selection and only switch screens in the
 * callback of that restore. UpdateState is called with each new state to swap the icon and its
 * shadow, and to hide the button on the reward screen. OnAndroidBackPressed reuses the same moves,
 * but ignores the Start and Reward screens.
 */
using System;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class BackButton : MonoBehaviour
{
    public Image Icon;
    public Image IconShadow;
    public Button Button;

    [Header("Resources")]
    public Sprite SettingsIcon;

    public Sprite HomeIcon;
    public Sprite BackIcon;

    void Awake()
    {
        // Registered once in Awake; OnClick reads the controller's state at tap time, so the
        // button keeps no state of its own.
        Button.onClick.AddListener(OnClick);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnAndroidBackPressed();
        }
    }

    private void OnClick()
    {
        var instance = MainSceneUIController.Instance;
        // RewardScreen has no case here and falls to default; UpdateState deactivates the button
        // in that state.
        switch (instance.CurrentState)
        {
            case MainSceneUIController.MainSceneUIState.StartScreen:
                GoToSettingsScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.HeroScreen:
                HideHeroScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.CustomizationScreen:
                HideCustomizationScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.SettingsScreen:
                HideSettingsScreen(instance);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private static void HideSettingsScreen(MainSceneUIController mainSceneUiController)
    {
        mainSceneUiController.SettingsScreen.Hide();
        mainSceneUiController.StartScreen.Show();
    }

    private static void HideCustomizationScreen(MainSceneUIController mainSceneUiController)
    {
        // The screen switch happens inside the callback, so Customization stays visible until
        // RestoreAvailableItem calls back, and it returns to the Hero screen, not Start.
        mainSceneUiController.CustomizationScreen.RestoreAvailableItem(() =>
        {
            mainSceneUiController.CustomizationScreen.Hide();
            mainSceneUiController.HeroScreen.ShowHero();
        });
    }

    private static void HideHeroScreen(MainSceneUIController mainSceneUiController)
    {
        // The same deferred pattern; the Hero screen hides only after RestoreAvailableCharacter
        // calls back, and then Start is shown.
        mainSceneUiController.HeroScreen.RestoreAvailableCharacter(() =>
        {
            mainSceneUiController.HeroScreen.Hide();
            mainSceneUiController.StartScreen.Show();
        });
    }

    private static void GoToSettingsScreen(MainSceneUIController mainSceneUiController)
    {
        mainSceneUiController.StartScreen.Hide();
        mainSceneUiController.SettingsScreen.Show();
    }

    /// <summary>
    /// Start shows the settings icon because a tap opens Settings, Customization shows the back
    /// icon, and Hero and Settings show the home icon because they lead to Start; icon and shadow
    /// always get the same sprite.
    /// </summary>
    public void UpdateState(MainSceneUIController.MainSceneUIState newState)
    {
        switch (newState)
        {
            case MainSceneUIController.MainSceneUIState.StartScreen:
                Icon.sprite = SettingsIcon;
                IconShadow.sprite = SettingsIcon;
                Show();
                break;
            case MainSceneUIController.MainSceneUIState.CustomizationScreen:
                Icon.sprite = BackIcon;
                IconShadow.sprite = BackIcon;
                Show();
                break;
            case MainSceneUIController.MainSceneUIState.HeroScreen:
            case MainSceneUIController.MainSceneUIState.SettingsScreen:
                Icon.sprite = HomeIcon;
                IconShadow.sprite = HomeIcon;
                Show();
                break;
            case MainSceneUIController.MainSceneUIState.RewardScreen:
                Hide();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        }
    }

    public void OnAndroidBackPressed()
    {
        var instance = MainSceneUIController.Instance;
        // The key may be pressed while no controller instance exists, so the press is dropped
        // instead of failing.
        if (instance == null)
        {
            return;
        }

        switch (instance.CurrentState)
        {
            // Unlike a button click, which opens Settings from Start, the Android back key does
            // nothing on Start or Reward.
            case MainSceneUIController.MainSceneUIState.StartScreen:
                break;
            case MainSceneUIController.MainSceneUIState.HeroScreen:
                HideHeroScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.CustomizationScreen:
                HideCustomizationScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.SettingsScreen:
                HideSettingsScreen(instance);
                break;
            case MainSceneUIController.MainSceneUIState.RewardScreen:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
