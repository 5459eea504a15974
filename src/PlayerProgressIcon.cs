/*
 * A ball's icon on the race progress bar; the local player's icon also shows its place.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerProgressIcon : MonoBehaviour
{
    public int PlayerId;
    public Image Icon;
    public Text PositionText;
}
