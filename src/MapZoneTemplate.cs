/*
 * Asset holding a zone's floor templates and a randomize-floor flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New map zone template", menuName = "HJOnline/Map zone")]
public class MapZoneTemplate : ScriptableObject
{
    public FloorTemplate[] FloorTemplates;
    public bool RandomizeFloor = true;
}
