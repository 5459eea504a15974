/*
 * Serializable sector setup with a type, a rotation angle and a rotation time.
 */
using System;
using UnityEngine;

[Serializable]
public class SectorTemplate
{
    public FloorSectorType Type;
    public float RotationAngle;
    public float RotationTime;

    /// <summary>
    /// Any nonzero angle counts, such as 15 or -15; an angle of 0 means the sector does not move.
    /// </summary>
    public bool IsMovable()
    {
        return Math.Abs(RotationAngle) > 0;
    }
}
