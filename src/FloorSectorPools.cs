/*
 * Holds prefab arrays assigned in the inspector and hands out a copy of the array that matches a
 * sector or satellite class name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloorSectorPools : MonoBehaviour
{
    public GameObject[] PortalViewPool;
    public GameObject[] StoneViewPool;
    public GameObject[] BonusChestPool;
    public GameObject[] BasicAmmoPool;
    public GameObject[] BasicSectorPool;
    public GameObject[] StoneSectorPool;
    public GameObject[] BonusSectorPool;

    /// <summary>
    /// The keys are nameof values, so renaming a class keeps the cases in step. The caller gets a
    /// fresh list and can change it without touching the arrays; for example, "StoneView" returns a
    /// copy of StoneViewPool.
    /// </summary>
    public List<GameObject> GetPoolByClassName(string className)
    {
        switch (className)
        {
            case nameof(BasicFloorSector):
                return new List<GameObject>(BasicSectorPool);
            case nameof(StoneFloorSector):
                return new List<GameObject>(StoneSectorPool);
            case nameof(BonusFloorSector):
                return new List<GameObject>(BonusSectorPool);
            case nameof(StoneView):
                return new List<GameObject>(StoneViewPool);
            case nameof(BonusSattelite):
                return new List<GameObject>(BonusChestPool);
            case nameof(BasicFloorSattelite):
                return new List<GameObject>(BasicAmmoPool);
            case nameof(PortalView):
                return new List<GameObject>(PortalViewPool);
        }
        // Any other name, including null, returns null.
        return null;
    }
}
