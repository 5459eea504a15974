/*
 * Sector satellite with only the base behavior, so it deactivates when force-destroyed.
 */
using UnityEngine;

public class PortalView : SectorSattelite
{
}
