/*
 * Loads a scene asynchronously while driving an ILoadingScreen. A repeat request for the current
 * scene is ignored while a GameManager exists.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour {
    private string _currentScene;
    private int _attempts;

    public void LoadScene(string sceneName, ILoadingScreen loadingScreen, Action onLoadFinishedAction) {
        // GameManager.TryReconnectToInternet clears the instance first: it reloads the scene it is on.
        if (sceneName.Equals(_currentScene) && GameManager.Instance != null) {
            return;
        }
        _currentScene = sceneName;
        _attempts = 0;

        var asyncOperation = SceneManager.LoadSceneAsync(sceneName);
        asyncOperation.allowSceneActivation = false;
        loadingScreen.OnStartLoad();

        // Spins until progress reaches 0.9, where Unity pauses while activation is off. It also
        // stops after 100 attempts if progress is still exactly 0.
        while(asyncOperation.progress < .9f && (_attempts < 100 || asyncOperation.progress > 0)){
            _attempts++;
            loadingScreen.UpdateProgress(asyncOperation.progress);
        }
        asyncOperation.allowSceneActivation = true;
        loadingScreen.OnFinishLoad();
        onLoadFinishedAction();
    }
}
