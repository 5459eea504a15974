/*
 * Asset giving a trail's PlayFab id, a paint flag and its prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New player trail", menuName = "HJOnline/Trail")]
public class TrailData : ScriptableObject
{
    public string PlayFabId;
    public bool Paint;
    public Trail Prefab;
}
