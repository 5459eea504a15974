/*
 * Shows one reward box slot and drives its box through the Locked, Unlocking, Ready and Wait
 * states. SetupBox fills the slot, picks the rarity mesh and calls SetState, which switches the
 * child roots for the state. Update counts Timer down each frame and moves the box to Ready once
 * the timer passes zero. A tap asks BoxController to start or finish unlocking, or during
 * Unlocking plays a rewarded ad whose completion has PlayFabManager shorten the time. After that,
 * or when the app regains focus, BoxController refreshes the slot.
 */
using System;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class BoxSlot : MonoBehaviour
{
    public GameObject EmptySlotView;

    public GameObject LockedRoot;
    public GameObject UnlockingRoot;
    public GameObject WaitRoot;
    public GameObject ReadyToOpenRoot;
    public GameObject AdsIcon;

    public Text LockedTimerText;

    public Text UnlockingTimerText;

    public Transform MeshHolder;
    public Animator Animator;

    /// <summary>
    /// One entry per rarity; SetupView activates every entry whose BoxRarity matches, so duplicates
    /// show together and no match shows nothing.
    /// </summary>
    [ElementName("BoxRarity", false)] public BoxView[] BoxViews;

    /// <summary>
    /// SetupBox clears this and ReleaseSlot sets it; taps and RefreshState do nothing while the
    /// slot is free.
    /// </summary>
    internal bool IsFree = true;

    internal PlayerBoxItem Item;

    internal CatalogItem ItemConfig;

    internal BoxState BoxState;
    /// <summary>
    /// Seconds left on the countdown; Update only ticks it while it is positive.
    /// </summary>
    internal float Timer;

    private Vector3 _originalScale;
    private bool _inputLocked;

    /// <summary>
    /// Id of the pending delayed call that repeats the ready animation.
    /// </summary>
    private int _readyAnimationId = -1;

    public void SetupTransform(Vector3 scale, Quaternion rotation)
    {
        MeshHolder.localScale = scale;
        // Kept because Show sets MeshHolder's scale to zero for new boxes and needs a target to
        // grow back to.
        _originalScale = scale;
        MeshHolder.rotation = rotation;
    }

    public void SetupBox(PlayerBoxItem boxItem, CatalogItem itemConfig, BoxState boxState)
    {
        IsFree = false;
        Item = boxItem;
        ItemConfig = itemConfig;

        // SetState below reads BoxState, so the state must be assigned before it runs.
        BoxState = boxState;

        EmptySlotView.SetActive(false);
        SetupView(boxItem.Rarity);

        SetState();
    }

    public void SetupView(BoxRarity rarityType)
    {
        foreach (var boxView in BoxViews)
        {
            boxView.SetVisible(boxView.BoxRarity == rarityType);
        }
    }

    public void ReleaseSlot()
    {
        IsFree = true;
        // Zeroing the timer stops the countdown in Update, so a released slot does not reach
        // FinishTimer later.
        Timer = 0;

        foreach (var boxView in BoxViews)
        {
            boxView.SetVisible(false);
        }

        HideOnWait();

        LockedRoot.SetActive(false);
        UnlockingRoot.SetActive(false);
        EmptySlotView.SetActive(true);
    }

    private void SetState()
    {
        // Any scheduled repeat is cancelled first, so leaving Ready ends the animation loop and
        // only the Ready case restarts it.
        StopReadyAnimation();
        switch (BoxState)
        {
            case BoxState.Locked:
                // Locked shows the full unlock duration, DurationSeconds from the catalog item's
                // CustomData JSON, not a running countdown.
                var boxCustomData = PlayFabSimpleJson.DeserializeObject<BoxCustomData>(ItemConfig.CustomData);
                LockedTimerText.text = TimeUtils.FormatDuration(boxCustomData.DurationSeconds);
                LockedRoot.SetActive(true);
                HideOnWait();
                UnlockingRoot.SetActive(false);
                ReadyToOpenRoot.SetActive(false);
                break;
            case BoxState.Unlocking:
                LockedRoot.SetActive(false);
                ReadyToOpenRoot.SetActive(false);
                HideOnWait();
                UnlockingRoot.SetActive(true);
                // The countdown resumes from the time left that BoxController reports, so a
                // refresh continues it instead of restarting it.
                UpdateTimer(BoxController.Instance.GetBoxDurationLeft(Item));
                break;
            case BoxState.Ready:
                UnlockingRoot.SetActive(false);
                HideOnWait();
                LockedRoot.SetActive(false);
                ReadyToOpenRoot.SetActive(true);
                StartReadyAnimation();
                break;
        }
    }

    private void StartReadyAnimation()
    {
        PlayActiveNowAnimation();
        // Reschedules itself every 3 seconds; each call overwrites the id, so the only pending
        // call is the one StopReadyAnimation cancels.
        _readyAnimationId = LeanTween.delayedCall(gameObject, 3, StartReadyAnimation).id;
    }

    private void StopReadyAnimation()
    {
        LeanTween.cancel(_readyAnimationId);
    }

    private void UpdateAdsIconVisible()
    {
        // Checked only when a timer is set or a skip completes, not every frame.
        AdsIcon.SetActive(GameManager.Instance.AdsManager.IsRewardedVideoAvailable());
    }

    public void Skip()
    {
        GameManager.Instance.AdsManager.ShowRewardedVideo(result =>
        {
            // Only a finished ad counts; any other result leaves the box as it was.
            if (result == ShowResult.Finished)
            {
                AnalyticsHelper.SendEvent("ad_rewarded");
                GameManager.Instance.PlayerManager.OnShowAds();
                // On success the new finish time goes to BoxController and the slot is refreshed;
                // RefreshState, passed as the second callback, re-runs SetupBox with the slot's
                // stored data.
                GameManager.Instance.PlayFabManager.SkipBoxTime(Item.ItemInstance.ItemInstanceId, newFinishTime =>
                {
                    UpdateAdsIconVisible();
                    BoxController.Instance.SetBoxUnlockTime(Item, newFinishTime);
                    BoxController.Instance.RefreshBox(this);
                }, RefreshState);
            }
        });
    }

    public void StartTimer(int duration)
    {
        HideOnWait();
        UnlockingRoot.SetActive(true);
        UpdateTimer(duration);
    }

    /// <summary>
    /// Only the value is set here; the text is updated by Update on the following frames.
    /// </summary>
    public void UpdateTimer(int duration)
    {
        Timer = duration;
        UpdateAdsIconVisible();
    }

    private void Update()
    {
        if (Timer > 0)
        {
            // Example: with Timer 1.0 and frames of 0.3 seconds, Timer goes 0.7, 0.4, 0.1, then
            // -0.2, and that frame calls FinishTimer.
            Timer -= Time.deltaTime;
            if (IsTimerFinished())
            {
                FinishTimer();
            }
            else
            {
                UpdateTime();
            }
        }
    }

    private void UpdateTime()
    {
        UnlockingTimerText.text = GetTimerStr();
    }

    public bool IsTimerFinished()
    {
        return Timer < 0;
    }

    public string GetTimerStr()
    {
        // Rounded up, so 0.2 seconds left still shows as one second.
        return TimeUtils.FormatDuration(Mathf.CeilToInt(Timer));
    }

    public void FinishTimer()
    {
        // The switch to Ready is local; SetState shows the ready view and starts the repeating
        // animation.
        BoxState = BoxState.Ready;
        SetState();
    }

    private void OnMouseUp()
    {
        if (_inputLocked)
        {
            return;
        }

        if (IsFree)
        {
            return;
        }

        // Boxes react to taps only while the main menu is on its start screen.
        if (MainSceneUIController.Instance.CurrentState != MainSceneUIController.MainSceneUIState.StartScreen)
        {
            return;
        }

        switch (BoxState)
        {
            case BoxState.Wait:
                break;
            case BoxState.Locked:
                // BoxController decides whether unlocking may start; on false nothing changes, and
                // on true the slot shows its wait view until it is refreshed.
                if (BoxController.Instance.StartUnlocking(this))
                {
                    PlayTapAnimation();
                    LockedRoot.SetActive(false);

                    BoxState = BoxState.Wait;
                    ShowOnWait();

                    GameManager.Instance.AudioManager.PlayBoxUnlock();
                }

                break;
            case BoxState.Unlocking:
                PlayTapAnimation();
                // Tapping an unlocking box offers a rewarded ad to shorten its time.
                Skip();
                break;
            case BoxState.Ready:
                PlayTapAnimation();
                ReadyToOpenRoot.SetActive(false);
                StopReadyAnimation();

                // The slot waits in Wait after asking BoxController to finish unlocking.
                BoxController.Instance.FinishUnlocking(Item);
                BoxState = BoxState.Wait;
                ShowOnWait();

                GameManager.Instance.AudioManager.PlayBoxOpen();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void RefreshState()
    {
        if (!IsFree)
        {
            // Reapplies the stored item, config and state, so views and the timer match the
            // current BoxState.
            SetupBox(Item, ItemConfig, BoxState);
        }
    }

    [Serializable]
    public class BoxView
    {
        public BoxRarity BoxRarity;
        public GameObject Mesh;

        public void SetVisible(bool visible)
        {
            Mesh.gameObject.SetActive(visible);
        }
    }

    public void Show(bool newBox)
    {
        gameObject.SetActive(true);

        if (newBox)
        {
            // A new box grows from zero to its stored scale over 1.2 seconds with an elastic ease.
            MeshHolder.localScale = Vector3.zero;
            LeanTween.scale(MeshHolder.gameObject, _originalScale, 1.2f).setEase(LeanTweenType.easeOutElastic);
        }
        else
        {
            MeshHolder.localScale = _originalScale;
        }
    }

    private void ShowOnWait()
    {
        WaitRoot.SetActive(true);
    }

    private void HideOnWait()
    {
        WaitRoot.SetActive(false);
    }

    public void PlayUnlockFailedAnimation()
    {
        Animator.SetBool("BoxDeny", true);
    }

    public void PlayActiveNowAnimation()
    {
        Animator.SetBool("BoxActiveShow", true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void PlayTapAnimation()
    {
        Animator.SetBool("BoxTap", true);
    }


    public void LockInput()
    {
        // Nothing in this class clears the flag.
        _inputLocked = true;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // The controller refreshes the slot first, then RefreshState reapplies its views from
            // the stored data.
            BoxController.Instance.RefreshBox(this);
            RefreshState();
        }
    }
}
