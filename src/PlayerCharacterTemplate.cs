/*
 * ScriptableObject asset describing a character: PlayFab id, rarity, ultimate type, mesh, skin
 * materials and color sets with trail gradients, plus bounds-checked lookups into those arrays.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New player skin", menuName = "HJOnline/Player skin")]
public class PlayerCharacterTemplate : ScriptableObject
{
    public string PlayFabId;
    public PlayerSkinRarity Rarity;
    public PlayerSkinCharacter Character;
    public UltimateType UltimateType;
    
    public Mesh Mesh;
    public bool ShowTail;
    public SkinMaterial[] Skins;
    public SkinColor[] Colors;

    [Serializable]
    public class SkinMaterial
    {
        public string PlayFabId;
        public Material Material;
    }
    
    [Serializable]
    public class SkinColor
    {
        public Color TextureColor;
        public Gradient TrailSidesGradient;
        public Gradient TrailInnerGradient;
    }

    /// <summary>
    /// True only for an index from 0 to Skins.Length - 1: with 3 skins, 2 is valid while 3 and -1
    /// are not.
    /// </summary>
    public bool HaveTexture(int textureIndex)
    {
        if (textureIndex < 0)
        {
            return false;
        }

        return Skins.Length > textureIndex;
    }

    public bool HaveColor(int colorIndex)
    {
        if (colorIndex < 0)
        {
            return false;
        }

        return Colors.Length > colorIndex;
    }

    /// <summary>
    /// Falls back to Colors[0] for any invalid index, such as 5 with three colors, so Colors needs
    /// at least one entry.
    /// </summary>
    public SkinColor GetColorByIndex(int colorIndex)
    {
        if (HaveColor(colorIndex))
        {
            return Colors[colorIndex];
        }

        return Colors[0];
    }
}
