/*
 * Shows and hides a character's lock overlay, and on unlock shrinks it to zero with a short
 * elastic tween.
 */
using UnityEngine;

public class CharacterLock : MonoBehaviour
{
    public void Show()
    {
        // The scale is reset to one because the unlock tween leaves the overlay at zero scale.
        gameObject.transform.localScale = Vector3.one;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void PlayLockedAnimation()
    {
    }

    public void PlayUnlockAunimation()
    {
        LeanTween.scale(gameObject, Vector3.zero, 0.2f).setEase(LeanTweenType.easeOutElastic);
    }
}
