/*
 * Serializable config that gives an ultimate its name, description and icon.
 */
using System;
using UnityEngine;

[Serializable]
public class UltimateData
{
#pragma warning disable 0649
    public UltimateType Type;
    public string Name;
    public string Description;
    public Sprite Icon;
#pragma warning restore 0649
}
