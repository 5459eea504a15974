/*
 * Stone satellite that can fly into a target transform while shrinking, then hides itself.
 */
using UnityEngine;

public class StoneView : SectorSattelite
{
    /// <summary>
    /// Reparents the stone to the target so that moving to local zero ends on the target. On
    /// completion the stone is hidden and put back under its first parent.
    /// </summary>
    public void MoveToAndDestroy(Transform toPos, float moveTime)
    {
        var originalParent = transform.parent;
        transform.parent = toPos;

        LeanTween.scale(gameObject, Vector3.zero, moveTime);
        
        LeanTween.moveLocal(gameObject, Vector3.zero, moveTime).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
        {
            gameObject.SetActive(false);
            transform.parent = originalParent;
        });
    }
}
