/*
 * Runtime state of one 22.5-degree floor sector. Its start angle comes from the sector index, and
 * Rotation, signed by the template's rotation direction, turns it. Angle, AngleEnd and Center
 * derive from that, and IsInsideSector tests angles against the range.
 */
using UnityEngine;

public class SectorData
{
    public float Rotation;
    public float RotationSpeed;
    public SectorState State;

    public readonly SectorTemplate SectorTemplate;
    public bool HaveLeftNeighbour;
    public bool HaveRightNeighbour = true;

    private float _angle;

    private readonly float _rotationVector;

    /// <summary>
    /// Leaves SectorTemplate null and _rotationVector 0, so Angle is just the set value, and Type,
    /// TotalRotation and Destroyable throw.
    /// </summary>
    public SectorData()
    {
    }

    public SectorData(SectorTemplate sectorTemplate, int sectorIndex, bool haveLeftNeighbour, bool haveRightNeighbour)
    {
        SectorTemplate = sectorTemplate;
        RotationSpeed = Mathf.Abs(sectorTemplate.RotationAngle / sectorTemplate.RotationTime);
        _rotationVector = (sectorTemplate.RotationAngle < 0) ? -1 : 1;
        // Index 3 gives 67.5; index 16 wraps to 0.
        _angle = (sectorIndex * 22.5f) % 360;
        HaveLeftNeighbour = haveLeftNeighbour;
        HaveRightNeighbour = haveRightNeighbour;
    }

    public float Angle
    {
        // Adding 360 keeps the C# remainder non-negative while the rotated sum stays above -360.
        get { return (360 + _angle + Rotation * _rotationVector) % 360; }
        set { _angle = value; }
    }

    public float AngleEnd
    {
        get { return (Angle + 22.5f) % 360; }
    }

    public FloorSectorType Type
    {
        get { return SectorTemplate.Type; }
    }

    public float TotalRotation
    {
        get { return SectorTemplate.RotationAngle; }
    }

    public bool Destroyable
    {
        get
        {
            var type = Type;

            return type == FloorSectorType.Destroyable || type == FloorSectorType.Glue || type == FloorSectorType.None || type == FloorSectorType.Portal;
        }
    }

    public float Center
    {
        // Not wrapped: a sector at 355 has its center at 366.25.
        get { return Angle + 22.5f / 2f; }
    }

    public bool IsInsideSector(float angle)
    {
        // A sector that straddles zero ends below its start.
        return Angle < AngleEnd ? angle >= Angle && angle < AngleEnd : angle >= Angle || angle < AngleEnd;
    }
}
