/*
 * Checks the menu through Play scripts: first sign-in and the account shown after focus returns,
 * the no-internet screen and its Retry, the force-update screen for an old version, and renaming
 * the hero. The rename test keeps a folder from Play.NewDataFolder and passes it to a second
 * Play.Run, so the new name is read back after a restart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void M1_LaunchSignsInAndShowsTheNewAccount()
    {
        // Regaining focus refreshes the two boxes and leaves the two empty slots empty.
        var output = Play.Run("wait 1\nfocus off\nfocus on\nwait 0.1\nshow\n");

        Assert.DoesNotContain("[exception]", output);
        Assert.Contains("field HeroNameField = " + Play.PlayerManager.PlayerData.PlayerName, output);
        Assert.Contains("text CoinsViewAmount = 300", output);
        Assert.Contains("text BoxPointsViewAmount = 0", output);
        // The two boxes show lock times of 1m 00s and 5m 00s.
        Assert.Contains("text LockedTime0 = 1m 00s", output);
        Assert.Contains("text LockedTime1 = 5m 00s", output);
        // Part 1 of the split is the first menu dump, which must show no LoadingText.
        Assert.DoesNotContain("LoadingText", output.Split("scene MainScreen")[1]);
    }

    [Fact]
    public void M1_WithoutNetworkTheNoInternetScreenRetriesAfterTheNetworkIsBack()
    {
        var output = Play.Run("net off\nwait 1\nshow\nnet on\ntap RetryButton\nwait 1\nshow\n");
        // shows[1] is the dump taken while offline and shows[2] the one after Retry.
        var shows = output.Split("scene MainScreen");

        Assert.Contains("button RetryButton", shows[1]);
        Assert.DoesNotContain("CoinsViewAmount", shows[1]);
        Assert.DoesNotContain("HeroButton", shows[1]);
        Assert.DoesNotContain("RetryButton", shows[2]);
        Assert.Contains("text CoinsViewAmount = 300", shows[2]);

        // A sign-in request that fails while the device stays online shows the screen too.
        Application.internetReachability = NetworkReachability.NotReachable;
        // Reachability is off only while LoadInventory is called and is restored at once, yet the
        // Retry screen still comes up.
        GameManager.Instance.PlayFabManager.LoadInventory();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.Contains("button RetryButton", Play.More("wait 0.1\nshow\n"));

        // After a return from a race, Retry still reloads the menu and signs in again.
        output = Play.More("tap TrainingButton\nwait 3\ntap CancelButton\nwait 3\nnet off\nwait 1\nnet on\ntap RetryButton\nwait 1\nshow\ntap HeroButton\n");
        Assert.DoesNotContain("RetryButton", output.Split("scene MainScreen").Last());
        Assert.DoesNotContain("[exception]", output);
    }

    [Fact]
    public void M1_AnOldVersionGetsTheForceUpdateScreenAndItsStoreLink()
    {
        var output = Play.Run("wait 1\nshow\ntap GoToStoreButton\n", version: "0.9.9");

        Assert.Contains("button GoToStoreButton", output);
        Assert.DoesNotContain("TrainingButton", output);
        Assert.DoesNotContain("CoinsViewAmount", output);
        Assert.Contains("[url] market://details?id=", output);
    }

    [Fact]
    public void M2_RenameKeepsATrimmedNameOf3To15CharactersAndARestartShowsIt()
    {
        var data = Play.NewDataFolder();
        Play.Run("wait 1\n", data);
        var oldName = Play.PlayerManager.PlayerData.PlayerName;

        var output = Play.More("type HeroNameField ab\nshow HeroNameField\ntype HeroNameField This name is far too long\nshow HeroNameField\ntype HeroNameField   Rocket Rider  \nwait 0.1\n");
        // Both the two-letter name and the over-long one are refused: the field's dump line with
        // the old name occurs twice, so the split gives three parts.
        Assert.Equal(2, output.Split("InputField text=" + oldName + " ").Length - 1);
        // The surrounding spaces are trimmed before the display name is sent.
        Assert.Contains("[playfab] display name Rocket Rider", output);

        Assert.Contains("field HeroNameField = Rocket Rider", Play.Run("wait 1\nshow\n", data));
    }
}
