/*
 * Satellite that, on forced destruction, hides its bonus and shows its effect instead of
 * deactivating itself.
 */
using UnityEngine;

public class BonusSattelite : SectorSattelite
{
#pragma warning disable 0649
    public GameObject Bonus;
    public GameObject FX;
#pragma warning restore 0649
    
    public override void ForceDestroy()
    {
        Bonus.SetActive(false);
        FX.SetActive(true);
    }
}
