/*
 * Serializable config that gives an inventory item type its display name and icon.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemResourceConfig
{
#pragma warning disable 0649
    public InventoryItemType ItemType;
    public string CustomName;
    public Sprite ItemIcon;
#pragma warning restore 0649
}
