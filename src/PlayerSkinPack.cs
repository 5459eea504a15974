/*
 * Asset listing every character template, in the order the hero screen browses them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New player skin pack", menuName = "HJOnline/Player skin pack")]
public class PlayerSkinPack : ScriptableObject
{
    public PlayerCharacterTemplate[] CharacterTemplates;
}
