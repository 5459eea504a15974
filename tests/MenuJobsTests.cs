/*
 * Runs end-to-end menu scenarios by feeding the headless player text scripts of waits, clicks,
 * taps, drags, swipes and back presses. Each test then checks scene objects, player data and the
 * printed output. Play.Run starts a session on a data folder and Play.More continues it, so state
 * left by earlier commands carries into later assertions. Passing a used folder back to Run
 * relaunches on saved data. Rich prepares such a folder with a chosen coin balance.
 */
using System.Linq;
using PlayFab;
using UnityEngine;
using Xunit;

public class MenuJobsTests
{
    /// <summary>
    /// The cast throws if the active scene controller is not the main screen's.
    /// </summary>
    private static MainScreenController Menu => (MainScreenController)SceneController.Instance;

    /// <summary>
    /// Looks the object up by name, then takes its component of type T.
    /// </summary>
    private static T Find<T>(string name) where T : Component => Engine.FindByName(name).GetComponent<T>();

    private static BoxSlot Slot(int i) => Find<BoxSlot>("BoxSlot" + i);

    /// <summary>A launched account with this many coins, for the purchase jobs.</summary>
    private static string Rich(int coins)
    {
        // The first launch creates the account. The balance is then written on the backend, and
        // the second launch on the same folder loads it into the client.
        var data = Play.NewDataFolder();
        Play.Run("wait 1\n", data);
        Backend.Instance.Current.Currencies["CN"] = coins;
        Play.Run("wait 1\n", data);
        return data;
    }

    [Fact]
    public void M3_DragSpinsTheHeroWhichEasesBackAndSwipesPlayTheFlips()
    {
        // The drag turns the hero away from 180 degrees. After another second it must have eased
        // back to within one degree.
        Play.Run("wait 1\ndrag 100\nwait 0.15\n");
        var hero = Menu.MainScreenPlayer;
        Assert.NotEqual(180f, hero.transform.eulerAngles.y, 0);
        Play.More("wait 1\n");
        Assert.Equal(180f, hero.transform.eulerAngles.y, 1);

        // Swipe down plays the forward salto and returns to Idle within 0.4 s. Swipe up plays the
        // backward salto.
        Play.More("swipe down\nwait 0.15\n");
        Assert.Equal("M_SaltoForward", hero.Body.Animator.LastParameter);
        Play.More("wait 0.4\n");
        Assert.Equal("Idle", hero.Body.Animator.LastParameter);
        Play.More("swipe up\nwait 0.15\n");
        Assert.Equal("M_SaltoBackward", hero.Body.Animator.LastParameter);
    }

    [Fact]
    public void M4_ABoxUnlocksOneAtATimeAnAdShortensItAndOpeningItGivesItsRewards()
    {
        // Clicking slot 1 while slot 0 unlocks leaves slot 1 Locked. About 0.5 s into a 60 s
        // unlock, the timer reads between 58 and 60.
        Play.Run("wait 1\nclick BoxSlot0\nwait 0.2\nclick BoxSlot1\nwait 0.5\n");
        Assert.Equal(BoxState.Unlocking, Slot(0).BoxState);
        Assert.InRange(Slot(0).Timer, 58, 60);
        Assert.Equal(BoxState.Locked, Slot(1).BoxState);
        Assert.Equal("BoxActiveShow", Slot(0).Animator.LastParameter);

        // A second click on the unlocking box plays a rewarded ad. The timer drops by about half,
        // into the 28 to 30 range.
        var output = Play.More("click BoxSlot0\nwait 0.5\n");
        Assert.Contains("[ads] finished rewardedVideo", output);
        Assert.InRange(Slot(0).Timer, 28, 30);

        // Thirty more seconds use up what the ad left of the timer.
        Play.More("wait 30\n");
        Assert.Equal(BoxState.Ready, Slot(0).BoxState);
        output = Play.More("click BoxSlot0\nwait 0.5\nshow\n");
        Assert.Contains("text RewardName1 = Coins", output);
        Assert.Contains("text RewardAmount1 = x", output);
        Assert.Contains("[audio] ResultCoin", output);
        Assert.True(Slot(0).IsFree);
        var coins = Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount;
        // The account starts with 300 coins, so the box must have added coins.
        Assert.True(coins > 300);

        // The coins panel shows the new balance, and one of the two starting boxes is left.
        output = Play.More("tap ContinueRewardsButton\nwait 0.5\nshow\n");
        Assert.Contains("text CoinsViewAmount = " + coins, output);
        Assert.Contains("button TrainingButton", output);
        Assert.Equal(1, Play.PlayerManager.PlayerData.BoxItems.Count);
    }

    [Fact]
    public void M5_HeroScreenBrowsesBuysUpgradesAndLeavingKeepsOnlyAnOwnedChoice()
    {
        // SPIKY costs 500 but the account has 300. The buy button is disabled, no coins move, and
        // leaving falls back to the owned roller.
        var output = Play.Run("wait 1\ntap HeroButton\ntap NextHeroButton\ntap BuyHeroButton\nwait 0.1\nshow\nwait 1\nback\nwait 0.2\n");
        Assert.Contains("text HeroName = SPIKY", output);
        Assert.Contains("text BuyHeroPrice = 500", output);
        Assert.Contains("button BuyHeroButton (not interactable)", output);
        Assert.Equal(300, Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount);
        Assert.Equal("char_roller", Play.PlayerManager.PlayerData.PlayerSkin.Template.PlayFabId);

        var data = Rich(1000);
        // With 1000 coins, the ultimate upgrade (100) and SPIKY (500) go through, leaving 400. The
        // text after the first scene marker must no longer show a buy button.
        output = Play.More("tap HeroButton\ntap UpgradeButton\nwait 0.3\ntap NextHeroButton\ntap BuyHeroButton\nwait 0.3\nshow\nback\nwait 0.3\n");
        Assert.Contains("text UltimateName = Ghost", output);
        Assert.DoesNotContain("BuyHeroButton", output.Split("scene MainScreen")[1]);
        Assert.Equal(1000 - 100 - 500, Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount);

        // Relaunching on the same folder shows the purchase and the upgrade were saved.
        output = Play.Run("wait 1\ntap HeroButton\nshow\ntap PrevHeroButton\nshow\n", data);
        Assert.Contains("text HeroName = SPIKY", output);
        Assert.Contains("text UltimateLevel = Level 2", output.Split("scene MainScreen")[2]);
        Assert.Equal(400, Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount);

        // Two not-enough-coins shakes that overlap leave the coins panel where it was.
        Rich(50);
        var coinsPanel = Engine.FindByName("CoinsView").transform;
        var rest = coinsPanel.localPosition;
        // The failed upgrade and the failed buy start two shakes 0.05 s apart. Waiting 2 s lets
        // both finish before the position is compared with the one captured before.
        Play.More("tap HeroButton\ntap UpgradeButton\nwait 0.05\ntap NextHeroButton\ntap BuyHeroButton\nwait 2\n");
        Assert.Equal(rest, coinsPanel.localPosition);
    }

    [Fact]
    public void M6_CustomizationBrowsesTabsBuysAndARestartShowsTheSavedLook()
    {
        var data = Rich(500);
        // Only the Sombrero is bought, so coins go from 500 to 300. The striped skin and the
        // browsed animations are only viewed.
        var output = Play.More("tap HeroButton\ntap CustomizeButton\nshow ItemName\ntap NextItemButton\nshow\ntap AccessoryTabButton\ntap NextItemButton\nshow\ntap BuyItemButton\nwait 0.5\n" +
                               "tap AnimationsTabButton\ntap NextItemButton\nshow ItemName\ntap WinAnimTabButton\ntap PrevItemButton\nshow ItemName\nback\nwait 0.2\nback\nwait 0.2\n");
        Assert.Contains("text=Roller classic", output);
        Assert.Contains("text ItemName = Roller striped", output);
        Assert.Contains("text BuyItemPrice = 150", output);
        Assert.Contains("text ItemName = Sombrero", output);
        Assert.Contains("text=Salto forward", output);
        Assert.Contains("text=Dub", output);
        Assert.Equal(300, Play.PlayerManager.GetCurrency(CurrencyType.Coins).Amount);

        // After the relaunch, the saved look holds the bought accessory (index 1) and no
        // browsed-only choices: texture 0 and the Jump animation.
        Play.Run("wait 1\n", data);
        var skin = Play.PlayerManager.PlayerData.PlayerSkin;
        Assert.Equal((1, 0, JumpAnimation.Jump), (skin.AccessoryIndex, skin.TextureIndex, skin.JumpAnimation));
        Assert.True(Menu.MainScreenPlayer.Body.Characters[0].CharacterAccessories[1].activeSelf);
    }

    [Fact]
    public void M7_SettingsSwitchAudioAndSensitivityAndKeepThem()
    {
        var data = Play.NewDataFolder();
        var output = Play.Run("wait 1\ntap BackButton\ntap AudioButton\ntap SensitivityFastButton\ntap BackButton\ntap HeroButton\nwait 0.5\n", data);
        // Starting one character past the match stops the theme line's own tag from matching, so
        // any later audio line fails the test.
        var afterOff = output.Substring(output.IndexOf("[audio] MenuTheme") + 1);
        Assert.DoesNotContain("[audio]", afterOff);
        Assert.False(GameManager.Instance.AudioManager.MenuTheme.isPlaying);

        // The relaunch shows both settings were saved. Pressing Audio again turns sound back on
        // and restarts the theme.
        output = Play.Run("wait 1\ntap BackButton\nshow\ntap AudioButton\nwait 0.1\n", data);
        Assert.Contains("text AudioText = Audio: off", output);
        Assert.Contains("text SensitivityText = Sensitivity: Fast", output);
        Assert.Contains("[audio] MenuTheme", output);
        Assert.Equal(MouseSensitivity.Fast, GameManager.Instance.ConfigManager.Settings.Sensitivity);
    }

    [Fact]
    public void M8_BackButtonAndBackKeyRouteAsTheMenuStateSays()
    {
        // The back key on the start screen keeps it there. The top BackButton on the start screen
        // opens settings and shows the home icon.
        Play.Run("wait 1\nback\nwait 0.1\n");
        var ui = MainSceneUIController.Instance;
        Assert.Equal(MainSceneUIController.MainSceneUIState.StartScreen, ui.CurrentState);
        Play.More("tap BackButton\n");
        Assert.Equal(MainSceneUIController.MainSceneUIState.SettingsScreen, ui.CurrentState);
        Assert.Same(ui.MainMenuTopPanel.BackButton.HomeIcon, ui.MainMenuTopPanel.BackButton.Icon.sprite);
        // Inside customization, the back key goes up one level to the hero screen. The BackButton
        // icon switches between back and settings to match the state.
        Play.More("back\nwait 0.1\ntap HeroButton\ntap CustomizeButton\n");
        Assert.Equal(MainSceneUIController.MainSceneUIState.CustomizationScreen, ui.CurrentState);
        Assert.Same(ui.MainMenuTopPanel.BackButton.BackIcon, ui.MainMenuTopPanel.BackButton.Icon.sprite);
        Play.More("back\nwait 0.1\n");
        Assert.Equal(MainSceneUIController.MainSceneUIState.HeroScreen, ui.CurrentState);
        Play.More("tap BackButton\n");
        Assert.Equal(MainSceneUIController.MainSceneUIState.StartScreen, ui.CurrentState);
        Assert.Same(ui.MainMenuTopPanel.BackButton.SettingsIcon, ui.MainMenuTopPanel.BackButton.Icon.sprite);
    }

    [Fact]
    public void M9_DebugInfoShowsTheVersionAndTheCharactersLeague()
    {
        // The version passed to Run becomes Application.version. A new account shows league D with
        // rating 0 for the roller.
        var output = Play.Run("wait 1\ntap BackButton\ntap DebugInfoButton\nshow\n", version: "1.2.3");
        Assert.Contains("text DebugVersion = Game version: 1.2.3", output);
        Assert.Contains("text DebugLeague = League: D ( char: Roller, rating: 0)", output);
    }
}
