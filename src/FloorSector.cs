/*
 * Base floor sector. It holds its side and body transforms, its data, a destroyed flag and its
 * satellites. By default, destruction simply deactivates it. Satellites added after destruction
 * are broken at once instead of being stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FloorSector : MonoBehaviour
{
#pragma warning disable 0649
    public Transform LeftSide;
    public Transform RightSide;
    public Transform Body;
    #pragma warning restore 0649

    internal SectorData SectorData;
    /// <summary>
    /// Set only by overrides of OnSectorDestroyed; the base version deactivates the object and
    /// leaves the flag false.
    /// </summary>
    internal bool SectorDestroyed;

    protected readonly List<SectorSattelite> Sattelites = new List<SectorSattelite>();

    public void SetStatic(bool isStatic)
    {
        gameObject.isStatic = isStatic;
        Body.gameObject.isStatic = isStatic;
    }

    /// <summary>
    /// A satellite that arrives after the sector is destroyed is broken immediately and not kept,
    /// so a later destruction never visits it.
    /// </summary>
    public void AddSattelite(SectorSattelite sattelite)
    {
        if (SectorDestroyed)
        {
            sattelite.ForceDestroy();
        }
        else
        {
            Sattelites.Add(sattelite);
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so subclasses of the given type are not included. Returns a
    /// new list, which is empty if nothing matches.
    /// </summary>
    public List<SectorSattelite> GetTypeSattelites(Type satteliteType)
    {
        var sattelites = new List<SectorSattelite>();
        foreach (var sectorSattelite in Sattelites)
        {
            if (sectorSattelite.GetType() == satteliteType)
            {
                sattelites.Add(sectorSattelite);
            }
        }
        return sattelites;
    }

    public virtual void OnSectorDestroyed()
    {
        gameObject.SetActive(false);
    }
}
