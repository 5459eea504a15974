/*
 * Shows the player's boxes in a fixed set of slots and drives each box through the Locked,
 * Unlocking and Ready states. A box's state comes from the "unlock_time" value in its item custom
 * data, compared with a server time. Unlock and open requests go out through
 * GameManager.Instance.PlayFabManager. The string-id methods then find the matching slot again, to
 * start its timer, recompute its state or free it. _activeBoxViews tracks the filled slots apart
 * from BoxSlots, and only one of those boxes may be unlocking at a time.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;

using Debug = UnityEngine.Debug;

public class BoxController : MonoBehaviour
{
    public static BoxController Instance;
    public GameObject BoxesContainer;
    public BoxSlotData[] BoxSlots;

    private Vector3 _visibleBoxesContainerPos;
    private Vector3 _hideBoxesContainerPos;
    
    private readonly List<BoxSlot> _activeBoxViews = new List<BoxSlot>();

    #region Unity functions
    
    private void Awake()
   {
       Instance = this; 
       // The hidden position is the visible one moved 1 unit along local z.
       _visibleBoxesContainerPos = transform.localPosition;
       _hideBoxesContainerPos = new Vector3(_visibleBoxesContainerPos.x, _visibleBoxesContainerPos.y, _visibleBoxesContainerPos.z + 1);

       // Each slot's scale and rotation come from the inspector and are applied once, here.
       foreach (var boxSlotData in BoxSlots)
       {
            boxSlotData.BoxSlot.SetupTransform(boxSlotData.SlotScale, Quaternion.Euler(boxSlotData.SlotRotation));
       }
   }
    
    #endregion

    #region Public functions

    public void ShowBoxes(List<PlayerBoxItem> boxItems, int serverTime)
    {
        // Every slot is freed before refilling, so slots are filled again in BoxSlots order. Boxes
        // whose instance appears in the returned new-items collection are shown as new.
        ClearBoxes();
        var newItems = GameManager.Instance.PlayerManager.GetAndClearNewItemsByClass("box");

        foreach (var boxItem in boxItems)
        {
            AddBoxFromItem(boxItem, serverTime, newItems.Contains(boxItem.ItemInstance));
        }
    }

    public void ShowBoxes()
    {
        LeanTween.moveLocal(BoxesContainer, _visibleBoxesContainerPos, 0.4f).setEase(LeanTweenType.easeOutCubic);
    }

    public void HideBoxes()
    {
        LeanTween.moveLocal(BoxesContainer, _hideBoxesContainerPos, 0.4f).setEase(LeanTweenType.easeOutCubic);
    }
    
    public void AddBoxFromItem(PlayerBoxItem boxItem, int serverTime, bool newBox)
    {
        var boxConfig = GameManager.Instance.PlayerManager.GetItemConfig(boxItem.ItemInstance.ItemId);
        var boxView = GetFreeSlot();
        // When every slot is taken the box is not shown and only an error is logged.
        if (boxView != null)
        {
            boxView.SetupBox(boxItem, boxConfig, DefineBoxState(boxItem, serverTime));
            if (boxView.BoxState == BoxState.Unlocking)
            {
                StartBoxUnlocking(boxView, GetBoxUnlockTime(boxItem), serverTime);
            }
            _activeBoxViews.Add(boxView);
            boxView.Show(newBox);
        } else
        {
            Debug.LogError("Box slot not found!");
        }
    }

    /// <summary>
    /// A missing or zero unlock time means Locked. Otherwise, with unlock_time 1000, server time
    /// 900 gives Unlocking and server time 1000 gives Ready.
    /// </summary>
    private BoxState DefineBoxState(PlayerBoxItem boxItem, int serverTime)
    {
        var unlockTime = GetBoxUnlockTime(boxItem);
        if (unlockTime > 0)
        {
            return unlockTime > serverTime ? BoxState.Unlocking : BoxState.Ready;
        }

        return BoxState.Locked;
    }

    private int GetBoxUnlockTime(PlayerBoxItem boxItem)
    {
        var customData = boxItem.ItemInstance.CustomData;
        if (customData != null && customData.ContainsKey("unlock_time"))
        {
            // The value is stored as a string, so int.Parse throws if it is not numeric.
            return int.Parse(customData["unlock_time"]);
        }

        return 0;
    }

    public int GetBoxDurationLeft(PlayerBoxItem boxItem)
    {
        var unlockTime = GetBoxUnlockTime(boxItem);
        var serverTime = GameManager.Instance.PlayFabManager.GetServerTimeSeconds();
        // The result is negative once the unlock time has passed, for example 1000 - 1030 = -30.
        return unlockTime - serverTime;
    }

    public void SetBoxUnlockTime(PlayerBoxItem boxItem, int finishTime)
    {
        // Creates the dictionary when it is absent and stores the time as a string, the format
        // GetBoxUnlockTime parses back.
        var boxCustomData = boxItem.ItemInstance.CustomData;
        if (boxCustomData == null)
        {
           boxCustomData = new Dictionary<string, string>();
           boxItem.ItemInstance.CustomData = boxCustomData;
        }

        if (boxCustomData.ContainsKey("unlock_time"))
        {
            boxCustomData["unlock_time"] = finishTime.ToString();
        }
        else
        {
            boxCustomData.Add("unlock_time", finishTime.ToString());
        }
    }

    private BoxSlot GetFreeSlot()
    {
        foreach (var boxSlotData in BoxSlots)
        {
            if (boxSlotData.BoxSlot.IsFree)
                return boxSlotData.BoxSlot;
        }

        return null;
    }

    private BoxSlot FindBoxViewByBoxInstanceId(string boxInstanceId)
    {
        foreach (var boxSlotData in BoxSlots)
        {
            // Free slots are skipped because their Item is not a current box.
            if (boxSlotData.BoxSlot.IsFree)
                continue;

            if (boxSlotData.BoxSlot.Item.ItemInstance.ItemInstanceId.Equals(boxInstanceId))
                return boxSlotData.BoxSlot;
        }

        return null;
    }

    public void StartBoxUnlocking(string boxInstanceId, int unlockTime, int serverTime)
    {
        StartBoxUnlocking(FindBoxViewByBoxInstanceId(boxInstanceId), unlockTime, serverTime);
    }

    public void StartBoxUnlocking(BoxSlot boxSlot, int unlockTime, int serverTime)
    {
        // The timer gets the remaining seconds, not the absolute unlock time.
        boxSlot.StartTimer(unlockTime - serverTime);
        boxSlot.BoxState = BoxState.Unlocking;
    }

    public bool StartUnlocking(BoxSlot slotToUnlock)
    {
        // If another box is already unlocking, the request is refused. The chosen slot plays a
        // failure animation, and after 0.3 s the box that is unlocking is highlighted.
        foreach (var activeBoxView in _activeBoxViews)
        {
            if (activeBoxView.BoxState == BoxState.Unlocking)
            {
                slotToUnlock.PlayUnlockFailedAnimation();

                LeanTween.delayedCall(0.3f, () =>
                {
                    activeBoxView.PlayActiveNowAnimation();
                });
                
                return false;
            }
        }
        
        // The local slot state is not changed here. It becomes Unlocking only when
        // StartBoxUnlocking is called.
        GameManager.Instance.PlayFabManager.StartBoxUnlocking(slotToUnlock.Item.ItemInstance.ItemInstanceId);
        AnalyticsHelper.SendEvent("box_unlocked", "id", slotToUnlock.Item.ItemInstance.ItemInstanceId);
        return true;
    }
    
    public bool FinishUnlocking(PlayerBoxItem boxViewItem)
    {
        // Returns true no matter how the open request turns out.
        GameManager.Instance.PlayFabManager.OpenBox(boxViewItem.ItemInstance.ItemId, boxViewItem.ItemInstance.ItemInstanceId);

        return true;
    }

    public void UpdateBoxState(string boxInstanceId, int serverTime)
    {
        var boxView = FindBoxViewByBoxInstanceId(boxInstanceId);
        if (boxView != null)
        {
            boxView.BoxState = DefineBoxState(boxView.Item, serverTime);
            boxView.RefreshState();
        }
    }

    public void OpenBox(string boxInstanceId)
    {
        for (var i = 0; i < _activeBoxViews.Count; i++)
        {
            // Only the first matching view is released and removed.
            if (_activeBoxViews[i].Item.ItemInstance.ItemInstanceId.Equals(boxInstanceId))
            {
                AnalyticsHelper.SendEvent("box_opened", "id", boxInstanceId);
                _activeBoxViews[i].ReleaseSlot();
                _activeBoxViews.RemoveAt(i);
                break;
            }
        }
    }

    public void ClearBoxes()
    {
        foreach (var boxSlotData in BoxSlots)
        {
            boxSlotData.BoxSlot.ReleaseSlot();
        }

        _activeBoxViews.Clear();
    }

    public void RefreshBox(BoxSlot selectedSlot)
    {
        switch (selectedSlot.BoxState)
        {
            // Wait leaves the slot untouched, while Locked and Ready rebuild it from its current
            // item, config and state.
            case BoxState.Wait:
                break;
            case BoxState.Locked:
            case BoxState.Ready:
                selectedSlot.SetupBox(selectedSlot.Item, selectedSlot.ItemConfig, selectedSlot.BoxState);
                break;
            case BoxState.Unlocking:
                var unlockTime = GetBoxUnlockTime(selectedSlot.Item);
                var serverTime = GameManager.Instance.PlayFabManager.GetServerTimeSeconds();
                // Reads the current server time again, so the timer restarts with the remaining
                // seconds, or finishes if the time has already passed.
                if (unlockTime > serverTime)
                {
                    StartBoxUnlocking(selectedSlot, unlockTime, serverTime);
                }
                else
                {
                    selectedSlot.FinishTimer();
                }
                break;
        }
    }

    public void LockInput()
    {
        // Only filled slots get their input locked.
        foreach (var boxSlot in _activeBoxViews)
        {
           boxSlot.LockInput();
        }
    }

    #endregion

    /// <summary>
    /// Per-slot inspector settings that Awake applies to the BoxSlot transform.
    /// </summary>
    [System.Serializable]
    public class BoxSlotData
    {
        public BoxSlot BoxSlot;
        public Vector3 SlotRotation;
        public Vector3 SlotScale = Vector3.one;
    }
}
