/*
 * Serializable pair that links a sector type to a satellite.
 */
using System;
using UnityEngine;

[Serializable]
public class SectorTypeSattelite
{
    public FloorSectorType SectorType;
    public SectorSattelite Sattelite;
}
