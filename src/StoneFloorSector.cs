/*
 * Stone sector that only deactivates when destroyed and never sets the destroyed flag.
 */
using UnityEngine;

public class StoneFloorSector : FloorSector
{
    public GameObject Mask;
    
    public override void OnSectorDestroyed()
    {
        gameObject.SetActive(false);
    }
}
