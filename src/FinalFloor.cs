/*
 * Floor with an extra array of transforms set in the inspector, named result positions.
 */
using UnityEngine;

public class FinalFloor : Floor
{
#pragma warning disable 0649
    public Transform[] ResultPositions;
#pragma warning restore 0649
}
