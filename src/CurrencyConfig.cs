/*
 * Serializable config that ties a currency type to its code, display name and icon.
 */
using System;
using UnityEngine;

[Serializable]
public class CurrencyConfig
{
#pragma warning disable 0649
    public CurrencyType Type;
    public string Code;
    public string DisplayName;
    public Sprite Icon;
#pragma warning restore 0649
}
