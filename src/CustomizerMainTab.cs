/*
 * Controls one main customization tab and its sub-tabs. Show restores the tab's full size, sets up
 * the sub-tabs once, selects the first one and reveals the sub-tab row. Hide shrinks the tab,
 * shows the card fader and clears every selection. Selecting a sub-tab calls back here so that the
 * other sub-tabs are deselected.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomizerMainTab : MonoBehaviour
{
#pragma warning disable 0649
    public GameObject SubTabsContainer;
    public GameObject CardFader;

    public Text Caption;

    public CustomizerSubTab[] SubTabs;
#pragma warning restore 0649

    private bool _inited;
    private bool _active;

    /// <summary>
    /// The sub-tabs load their config only on the first Show.
    /// </summary>
    private void TryInit()
    {
        if(_inited)
            return;

        _inited = true;
        
        foreach (var subTab in SubTabs)
        {
            subTab.Init(this);
        }
    }
    
    public void Show()
    {
        if(_active)
            return;
        
        TryInit();
        transform.localScale = Vector3.one;
        // Requires at least one sub-tab. Because Hide deselects all of them, each Show selects the
        // first one again.
        SubTabs[0].OnClick();
        SubTabsContainer.SetActive(true);
        CardFader.SetActive(false);
        _active = true;
    }

    public void Hide()
    {
        // The 0.92 scale marks an inactive tab, and Show restores 1. Unlike Show, Hide has no
        // guard and runs even when the tab is already hidden.
        transform.localScale = new Vector3(0.92f, 0.92f, 1);
        SubTabsContainer.SetActive(false);
        CardFader.SetActive(true);
        DeselectAllSubTabs();
        _active = false;
    }

    private void DeselectAllSubTabs()
    {
        foreach (var subTab in SubTabs)
        {
            subTab.OnDeselected();
        }
    }

    public void OnSubTabSelected(CustomizationSlotType slotType)
    {
        foreach (var subTab in SubTabs)
        {
            if (subTab.SlotType != slotType)
            {
                subTab.OnDeselected();
            }
        }
    }
}
