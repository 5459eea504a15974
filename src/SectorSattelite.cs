/*
 * Base class for objects attached to a sector; by default, forced destruction deactivates the
 * object.
 */
using UnityEngine;

public class SectorSattelite : MonoBehaviour
{
    public virtual void ForceDestroy()
    {
        gameObject.SetActive(false);
    }
}
