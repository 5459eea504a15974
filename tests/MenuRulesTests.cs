/*
 * Checks narrower menu rules by starting a session and then calling controllers and managers
 * directly. The tests set box unlock times, browse skins and animations, query the inventory, and
 * send backend requests that are meant to be refused. Each test then checks slot states, displayed
 * text, balances and item counts. The starting account used here has two boxes, 300 coins and one
 * character.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

public class MenuRulesTests
{
    [Fact]
    public void BoxStateFollowsTheUnlockTimeAndTheSlotCountsDownToReady()
    {
        Play.Run("wait 1\n");
        var boxes = BoxController.Instance;
        var items = Play.PlayerManager.PlayerData.BoxItems;
        var now = GameManager.Instance.PlayFabManager.GetServerTimeSeconds();
        // One second in the past makes the box Ready, and two seconds ahead makes it Unlocking.
        // The third slot has no box.
        boxes.SetBoxUnlockTime(items[0], now - 1);
        boxes.SetBoxUnlockTime(items[1], now + 2);
        boxes.ShowBoxes(items, now);

        var slots = boxes.BoxSlots.Select(s => s.BoxSlot).ToArray();
        Assert.Equal(BoxState.Ready, slots[0].BoxState);
        Assert.Equal(BoxState.Unlocking, slots[1].BoxState);
        Assert.True(slots[2].IsFree);
        Play.More("wait 1\n");
        Assert.Equal("2s", slots[1].UnlockingTimerText.text);
        // By now the two-second unlock has passed, so the slot switches to Ready and shows its
        // ready root.
        Play.More("wait 1.1\n");
        Assert.Equal(BoxState.Ready, slots[1].BoxState);
        Assert.True(slots[1].ReadyToOpenRoot.activeSelf);
    }

    [Fact]
    public void BoxesIgnoreClicksAwayFromTheStartScreenAndAfterInputIsLocked()
    {
        // A box click on the hero screen is ignored. So is one on the start screen after
        // LockInput.
        Play.Run("wait 1\ntap HeroButton\nclick BoxSlot0\nwait 0.3\n");
        var slot = BoxController.Instance.BoxSlots[0].BoxSlot;
        Assert.Equal(BoxState.Locked, slot.BoxState);
        Play.More("back\nwait 0.1\n");
        BoxController.Instance.LockInput();
        Play.More("click BoxSlot0\nwait 0.3\n");
        Assert.Equal(BoxState.Locked, slot.BoxState);
    }

    [Fact]
    public void BrowsingWrapsAroundAtBothEnds()
    {
        Play.Run("wait 1\n");
        var skins = GameManager.Instance.SkinManager;
        var all = skins.PlayerSkinPack.CharacterTemplates;
        // Next from index 2 gives index 0 and previous from index 0 gives index 2, so browsing
        // wraps over a three-character pack.
        Assert.Same(all[0], skins.GetNextCharacter(all[2]));
        Assert.Same(all[2], skins.GetPreviousCharacter(all[0]));
        // The enum helpers wrap the same way: the last jump animation steps to the first, and the
        // first win animation steps back to the last.
        Assert.Equal(JumpAnimation.Jump, JumpAnimation.M_BackHands.Next());
        Assert.Equal(WinAnimation.W_Dub, WinAnimation.W_Jumps.Prev());

        // Prev on the first item of each tab lands on that tab's last item.
        var output = Play.More("tap HeroButton\ntap CustomizeButton\ntap PrevItemButton\nshow ItemName\ntap TrailTabButton\ntap PrevItemButton\nshow ItemName\ntap AccessoryTabButton\ntap PrevItemButton\nshow ItemName\n");
        Assert.Contains("text=Roller striped", output);
        Assert.Contains("text=Star trail", output);
        Assert.Contains("text=President", output);
    }

    [Fact]
    public void OwnershipChecksFollowTheInventory()
    {
        Play.Run("wait 1\n");
        var manager = Play.PlayerManager;
        // A new inventory holds only the index-0 accessory and trail, the first roller skin and
        // the default victory animation. The president hat costs no coins.
        Assert.True(manager.HaveAccessory(0));
        Assert.False(manager.HaveAccessory(1));
        Assert.True(manager.HaveTrail(0));
        Assert.False(manager.HaveTrail(1));
        Assert.True(manager.HaveCharacterSkin("char_roller", "skin_roller_1"));
        Assert.False(manager.HaveCharacterSkin("char_roller", "skin_roller_2"));
        Assert.False(manager.HaveCharacterSkin("char_spiky", "skin_spiky_1"));
        Assert.True(manager.HaveAnimation("anim_victory_default"));
        Assert.False(manager.HaveItem("hat_5"));
        Assert.Equal(0, manager.GetItemCoinsPrice(manager.GetItemConfig("hat_2_president")));
    }

    [Fact]
    public void RefusedRequestsLeaveTheBoxesAndThePurchasesAsTheyWere()
    {
        Play.Run("wait 1\n");
        var playFab = GameManager.Instance.PlayFabManager;
        var boxes = Play.PlayerManager.PlayerData.BoxItems.Select(b => b.ItemInstance).ToArray();
        var failures = 0;

        // An unknown id, opening a box that is not ready, then starting box 0's unlock, which
        // succeeds.
        playFab.StartBoxUnlocking("nope");
        playFab.OpenBox(boxes[0].ItemId, boxes[0].ItemInstanceId);
        playFab.StartBoxUnlocking(boxes[0].ItemInstanceId);
        // The pause lets box 0's unlock take hold, so box 1's request meets AnotherBoxUnlocking.
        // The three failure callbacks that follow each add one.
        var output = Play.More("wait 0.1\n");
        playFab.StartBoxUnlocking(boxes[1].ItemInstanceId);
        playFab.SkipBoxTime(boxes[1].ItemInstanceId, time => { }, () => failures++);
        playFab.BuyCharacter("char_spiky", items => { }, () => failures++);
        playFab.BuyCustomizationItem("hat_2_president", items => { }, () => failures++);
        output += Play.More("wait 0.1\n");

        Assert.Contains("Error: UnknownBox", output);
        Assert.Contains("Error: BoxNotReady", output);
        Assert.Contains("Error: AnotherBoxUnlocking", output);
        Assert.Equal(3, failures);
        var slots = BoxController.Instance.BoxSlots.Select(s => s.BoxSlot).ToArray();
        // After the refusals, box 0 is still unlocking, box 1 locked, both boxes kept, 300 coins
        // and one character.
        Assert.Equal((BoxState.Unlocking, BoxState.Locked), (slots[0].BoxState, slots[1].BoxState));
        Assert.Equal(2, Play.PlayerManager.PlayerData.BoxItems.Count);
        Assert.Equal(300, Backend.Instance.Current.Currencies["CN"]);
        Assert.Single(Play.PlayerManager.PlayerData.CharacterItems);
    }
}
