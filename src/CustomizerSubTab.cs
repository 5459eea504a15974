/*
 * One slot button inside a main customization tab. It takes its caption and icon from the slot's
 * config, tells the customization screen when it is clicked, and swaps between its selected and
 * deselected views.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomizerSubTab : MonoBehaviour
{
#pragma warning disable 0649
    public CustomizationSlotType SlotType;
    
    public UICameraView UiCameraView;
    public Button TabButton;
    public Text TabCaption;
    public Image TabIcon;
    public GameObject SelectedView;
    public GameObject DeselectedView;
#pragma warning restore 0649

    internal CustomizerMainTab ParenTab;
    private bool _active;

    /// <summary>
    /// Called by the parent tab before any click; it stores the parent that OnSelected reports to.
    /// </summary>
    public void Init(CustomizerMainTab parenTab)
    {
        ParenTab = parenTab;
        var config = GameManager.Instance.PlayerManager.GetCustomizationConfig(SlotType);
        TabCaption.text = config.DisplayName;
        TabIcon.sprite = config.Icon;
    }
    
    /// <summary>
    /// Clicking an already active tab does nothing, so the screen is not told twice.
    /// </summary>
    public void OnClick()
    {
        if(_active)
            return;
        
        CustomizationScreen.Instance.OnCustomizationSlotSelected(SlotType);
        OnSelected();
    }

    public void OnSelected()
    {
        if(_active)
            return;
        
        UiCameraView.SetUiCamView();
        SelectedView.SetActive(true);
        DeselectedView.SetActive(false);
        // The parent deselects every sibling whose slot type differs, then this tab is marked
        // active. Two sub-tabs that share a slot type would both stay selected.
        ParenTab.OnSubTabSelected(SlotType);
        _active = true;
    }

    public void OnDeselected()
    {
        SelectedView.SetActive(false);
        DeselectedView.SetActive(true);
        _active = false;
    }
}
