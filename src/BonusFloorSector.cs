/*
 * Sector that, when destroyed, only flags itself and force-destroys its satellites once; it does
 * not hide itself.
 */
using UnityEngine;

public class BonusFloorSector : FloorSector
{
    public override void OnSectorDestroyed()
    {
        if(SectorDestroyed)
            return;

        SectorDestroyed = true;
        for (int i = 0; i < Sattelites.Count; i++)
        {
            if (Sattelites[i])
            {
                Sattelites[i].ForceDestroy();
            }
        }
    }
}
