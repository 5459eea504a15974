/// <summary>
/// Callbacks for a loading view, called as start, progress updates, then finish; LoadingScreen
/// implements it.
/// </summary>
public interface ILoadingScreen
{
    void OnStartLoad();
    void UpdateProgress(float progress);
    void OnFinishLoad();
}
