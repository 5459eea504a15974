/*
 * Acts as a singleton that holds every manager and survives scene loads. Only the first instance's
 * Awake initializes the managers, in a fixed order, with ConfigManager before AudioManager, whose
 * sounds read ConfigManager.Settings. ConnectToPlayFab starts network checks and then either
 * reports configs ready or logs in. TryReconnectToInternet tears this object down and reloads the
 * main screen, so the next GameManager to wake runs the whole setup again.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    [Header("Managers")]
    public PlayerManager PlayerManager;
    public SkinManager SkinManager;
    public PlayFabManager PlayFabManager;
    public ConfigManager ConfigManager;
    public RewardsManager RewardsManager;
    public LevelManager LevelManager;
    public SceneLoader SceneLoader;
    public AnalyticsManager AnalyticsManager;
    public AdsManager AdsManager;
    public AudioManager AudioManager;
    public NetworkChecker NetworkChecker;

    [Header("State")]
    public GameMode GameMode;
    
    private void Awake()
    {
        // Initialize the singleton instance.
        if (Instance == null)
        {
            Instance = this;
            SkinManager.Init();
            PlayFabManager.Init();
            ConfigManager.Init();
            PlayerManager.Init();
            RewardsManager.Init();
            LevelManager.Init();
            AdsManager.Init();
            AudioManager.Init();
        }
        else if (Instance != this)
        {
            // A duplicate from a reloaded scene removes itself; DontDestroyOnLoad is still called
            // on it before Unity destroys it at the end of the frame.
            Destroy(gameObject);
        }

        // Do not destroy
        DontDestroyOnLoad(gameObject);
    }

    public void ConnectToPlayFab()
    {
        NetworkChecker.StartCheck();
        // When already logged in, login is skipped and the scene is told it is ready at once.
        if (PlayFabManager.IsLoggedIn())
        {
            OnConfigsLoaded();
        }
        else
        {
            PlayFabManager.Login();
        }
    }

    #region Callbacks

    public void OnConfigsLoaded()
    {
        SceneController.Instance.OnSceneReady();
    }

    public void OnNoInternet()
    {
        SceneController.Instance.LoadingScreen.Hide();
        SceneController.Instance.NoInternetConnectionScreen.Show();
    }

    public void TryReconnectToInternet()
    {
        // Clearing Instance first lets the next GameManager to wake become the singleton; Destroy
        // is deferred to the end of the frame, so LoadMainScreen can still use SceneLoader.
        Instance = null;
        Destroy(gameObject);
        LoadMainScreen();
    }

    #endregion

    public void LoadGameScene()
    {
        SceneLoader.LoadScene("Game", SceneController.Instance.LoadingScreen, () => 
        {
        });
    }

    public void LoadMainScreen()
    {
        SceneLoader.LoadScene("MainScreen", SceneController.Instance.LoadingScreen, () =>
        {
        });
    }
}
