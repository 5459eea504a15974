/*
 * Asset describing a map as zones, a floor count (default 100) and a zone size (default 30).
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New map template", menuName = "HJOnline/Map")]
public class MapTemplate: ScriptableObject
{
    public MapZoneTemplate[] Zones;
    public int FloorsAmount = 100;
    public int FloorsZoneSize = 30;
}
