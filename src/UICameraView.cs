/*
 * Moves the menu camera to the close view of the hero used by the hero and customization screens.
 */
using UnityEngine;

public class UICameraView : MonoBehaviour
{
    public Transform Camera;
    public Vector3 Position;
    public Vector3 Rotation;
    public float MoveTime = 0.3f;

    public void SetUiCamView()
    {
        LeanTween.cancel(Camera.gameObject);
        LeanTween.move(Camera.gameObject, Position, MoveTime).setEase(LeanTweenType.easeOutQuad);
        LeanTween.rotate(Camera.gameObject, Rotation, MoveTime).setEase(LeanTweenType.easeOutQuad);
    }
}
