/*
 * Base class for each scene's controller. Awake publishes the instance through the static Instance
 * field so that input and inventory code can reach the current scene. Every callback is an empty
 * virtual method, and subclasses override only the ones they handle.
 */
using UnityEngine;

public class SceneController : MonoBehaviour
{
#pragma warning disable 0649
    public static SceneController Instance;
    public LoadingScreen LoadingScreen;
    public ForceUpdateScreen ForceUpdateScreen;
    public NoInternetConnectionScreen NoInternetConnectionScreen;
    public RewardScreen RewardScreen;
#pragma warning restore 0649

    private void Awake()
    {
        // Overwritten by each controller that wakes, so it points at the latest one.
        Instance = this;
        
        NoInternetConnectionScreen.Hide();
    }

    public void PlayTapAudio()
    {
        GameManager.Instance.AudioManager.PlayTap();
    }

    public virtual void OnSceneReady()
    {
    }

    public virtual void OnDragX(float dragDx)
    {
    }

    public virtual void OnDoubleClick()
    {
    }

    public virtual void OnDragStop()
    {
    }

    public virtual void OnInventoryUpdated()
    {
    }
    
    public virtual void PlayTheme()
    {
    }
    
    public virtual void OnSwipeDown()
    {
    }
    
    public virtual void OnSwipeUp()
    {
    }
}
