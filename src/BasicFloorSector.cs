/*
 * Floor sector whose destruction breaks its satellites and swaps the intact floor, frame and sides
 * for a broken model and an effect. The sector object itself stays active.
 */
using UnityEngine;

public class BasicFloorSector : FloorSector
{
#pragma warning disable 0649
    public GameObject Skirt;
    public GameObject Frame;
    public MeshFilter Floor;

    public GameObject DestroyedFx;
    public GameObject Broken;
#pragma warning restore 0649
    
    public override void OnSectorDestroyed()
    {
        // The flag turns repeat calls into no-ops, so the satellites and the effect are handled
        // only once.
        if(SectorDestroyed)
            return;

        SectorDestroyed = true;
        
        for (int i = 0; i < Sattelites.Count; i++)
        {
            // Entries can be destroyed Unity objects, which test false and are skipped.
            if (Sattelites[i])
            {
                Sattelites[i].ForceDestroy();
            }
        }
        PlayDestroyedAnimation();
    }

    private void PlayDestroyedAnimation()
    {
        Floor.gameObject.SetActive(false);
        Frame.SetActive(false);
        LeftSide.gameObject.SetActive(false);
        RightSide.gameObject.SetActive(false);
        
        Broken.SetActive(true);
        DestroyedFx.SetActive(true);
    }

}
