/*
 * Asset listing one floor's sector templates, plus a flag for randomizing the floor's angle.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New floor template", menuName = "HJOnline/Floor")]
public class FloorTemplate : ScriptableObject
{
    [ElementName("Type")]
    public SectorTemplate[] SectorTemplates;
    public bool RandomizeAngle = true;
}
