/*
 * A ball's trail: its side and inner trail renderers, painted in the character's colour.
 */
using UnityEngine;

public class Trail : MonoBehaviour
{
    public TrailRenderer TrailSides;
    public TrailRenderer TrailInner;
}
