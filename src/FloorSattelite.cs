/*
 * Base class for objects placed on a whole floor; it exposes a particle system.
 */
using UnityEngine;

public class FloorSattelite : MonoBehaviour
{
    public ParticleSystem Particles;
}
