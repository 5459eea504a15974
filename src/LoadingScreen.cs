/*
 * Full-screen loader with a progress bar, shown while PlayFab connects and while a scene loads.
 */
using UnityEngine.UI;

public class LoadingScreen : AbstractScreen, ILoadingScreen
{
    public Slider ProgressBar;

    public void OnStartLoad()
    {
        ProgressBar.value = 0;
        Show();
    }

    public void UpdateProgress(float progress)
    {
        ProgressBar.value = progress;
    }

    public void OnFinishLoad()
    {
        ProgressBar.value = 1;
    }
}
