/*
 * Serializable entry that pairs a customization slot type with the caption and icon its sub-tab
 * shows.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomizationConfig
{
#pragma warning disable 0649
    public CustomizationSlotType Type;
    public string DisplayName;
    public Sprite Icon;
#pragma warning restore 0649
}
