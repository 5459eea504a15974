/*
 * Base class of every screen: Show activates its object and Hide deactivates it.
 */
using UnityEngine;

public class AbstractScreen : MonoBehaviour
{
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
