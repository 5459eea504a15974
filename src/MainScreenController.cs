/*
 * Runs the main menu scene. Start shows the loading screen and connects to PlayFab, and
 * OnSceneReady fills in the hero's skin, name, reward boxes and currencies, then hides the loader
 * and plays the menu theme. Drag and swipe callbacks from the input controller spin the hero or
 * play flips. Choosing a mode locks input, plays a jump-out animation and loads the game scene
 * once that animation's time has passed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainScreenController : SceneController
{
#pragma warning disable 0649
    public PlayerController MainScreenPlayer;
    public EventSystem EventSystem;
    public BoxController BoxController;
    public StartScreen StartScreen;
    public InventoryViewController InventoryViewController;
    
    public SkinnedMeshRenderer RoofTrapDoor;
    
    [Header("Animation")]
    public Vector3 StartGamePlayerUpOffset = new Vector3(0, 0.5f, 0);
    public float StartGameMoveUpDuration = 0.5f;
    public Vector3 StartGamePlayerDownOffset = new Vector3(0, 1f, 0);
    public float StartGameMoveDownDuration = 1f;
    
    public InputField HeroNameField;
#pragma warning restore 0649

    /// <summary>
    /// Captured once in Start. The drag-release tween and both start-game moves are measured from
    /// these values, so they never drift however often the hero is spun.
    /// </summary>
    private Vector3 _playerDefaultPosition;
    private Vector3 _playerDefaultRotatin;
    /// <summary>
    /// Id of the latest spring-back rotation tween, kept so that a new drag can cancel it; it
    /// starts at -1 before any drag has ended.
    /// </summary>
    private int _rotateAnimation = -1;

    private void Start()
    {
        _playerDefaultPosition = MainScreenPlayer.transform.position;
        _playerDefaultRotatin = MainScreenPlayer.transform.rotation.eulerAngles;

        LoadingScreen.Show();
        GameManager.Instance.ConnectToPlayFab();
    }

    /// <summary>
    /// Reads the player data and the PlayFab server time, so it expects both to be loaded. The
    /// loading screen shown in Start is hidden only here.
    /// </summary>
    public override void OnSceneReady()
    {
        GameManager.Instance.SkinManager.UpdateBodySkin(MainScreenPlayer.Body, GameManager.Instance.PlayerManager.PlayerData.PlayerSkin);
        MainScreenPlayer.Body.DisableTrail();
        
        HeroNameField.text = GameManager.Instance.PlayerManager.PlayerData.PlayerName;

        var boxItems = GameManager.Instance.PlayerManager.PlayerData.BoxItems;
        var serverTime = GameManager.Instance.PlayFabManager.GetServerTimeSeconds();
        
        StartScreen.Show();
        BoxController.ShowBoxes(boxItems, serverTime);
        InventoryViewController.SetupCurrencies(GameManager.Instance.PlayerManager.PlayerData.Currencies);
        LoadingScreen.Hide();
        
        PlayTheme();
    }

    public override void PlayTheme()
    {
        GameManager.Instance.AudioManager.PlayMenuTheme();
    }

    /// <summary>
    /// The player manager returns the name it stored, which may differ from what was typed, so that
    /// value is written back to the field before the name is pushed to PlayFab.
    /// </summary>
    public void SetPlayerName()
    {
        var newName = GameManager.Instance.PlayerManager.UpdatePlayerName(HeroNameField.text);
        HeroNameField.text = newName;
        GameManager.Instance.PlayFabManager.UpdatePlayfabName();
    }

    public override void OnDragX(float dragDx)
    {
        // Stops any spring-back that is still running so it does not fight the finger's rotation.
        LeanTween.cancel(_rotateAnimation);
        MainScreenPlayer.transform.Rotate(Vector3.up, -dragDx);
    }

    public override void OnDragStop()
    {
        // Eases the hero back to the rotation captured in Start over 0.8 s.
        _rotateAnimation = LeanTween.rotate(MainScreenPlayer.gameObject, _playerDefaultRotatin, 0.8f).setEase(LeanTweenType.easeOutQuad).id;
    }

    private LTDescr MovePlayerUpAnim()
    {
        return LeanTween.move(MainScreenPlayer.gameObject, _playerDefaultPosition + StartGamePlayerUpOffset, StartGameMoveUpDuration)
            .setEase(LeanTweenType.easeInCirc);
    }

    private LTDescr MovePlayerDownAnim()
    {

        // With the default offsets the hero rises to 0.5 above the start point and then falls to 1
        // below it.
        return LeanTween.move(MainScreenPlayer.gameObject, _playerDefaultPosition - StartGamePlayerDownOffset, StartGameMoveDownDuration)
            .setEase(LeanTweenType.easeOutCirc);
    }
    
    /// <summary>
    /// The first step only launches a separate tween that drives blend shape 0 from 100 to 0 over
    /// the up duration, so it runs alongside the jump rather than before it. After it come the jump
    /// pose, the rise, the fly pose and the fall.
    /// </summary>
    private void PlayJumpAnimation()
    {
        var seq = LeanTween.sequence();
        seq.append(() =>
        {
            LeanTween.value(100, 0, StartGameMoveUpDuration).setOnUpdate(val =>
            {
                RoofTrapDoor.SetBlendShapeWeight(0, val);
            });
        });
        seq.append(() => MainScreenPlayer.AnimationController.PlayJump());
        seq.append(MovePlayerUpAnim());
        seq.append(() => MainScreenPlayer.AnimationController.PlayFly());
        seq.append(MovePlayerDownAnim());
    }

    private void GoToGameScene(GameMode gameMode)
    {
        // Without a network the call only logs and returns, leaving input unlocked and the start
        // screen shown so that the player can press again.
        if (!GameManager.Instance.NetworkChecker.IsNetworkAvailable())
        {
            Debug.Log("Can't start game. Network not available");
            return;
        }
        
        LockInput();
        StartScreen.Hide();
        GameManager.Instance.GameMode = gameMode;

        PlayJumpAnimation();
        // Waits for the sum of both move durations, 0.5 + 1 = 1.5 s by default, so the scene loads
        // as the fall ends.
        LeanTween.delayedCall(StartGameMoveUpDuration + StartGameMoveDownDuration, () => GameManager.Instance.LoadGameScene());
    }

    public override void OnInventoryUpdated()
    {
        InventoryViewController.Instance.UpdateCurrencies(GameManager.Instance.PlayerManager.PlayerData.Currencies);
    }

    public void StartTrainingGame()
    {
        GoToGameScene(GameMode.Training);
    }

    public void StartQuickPlayGame()
    {
        GoToGameScene(GameMode.QuickPlay);
    }

    public void StartCompetitionGame()
    {
        GoToGameScene(GameMode.Competition);
    }
    
    public void LockInput()
    {
        // Disabling the event system blocks every UI click, including another mode button, while
        // the start animation plays; nothing here enables it again.
        EventSystem.enabled = false;
        BoxController.LockInput();
    }

    public override void OnSwipeDown()
    {
        MainScreenPlayer.AnimationController.PlayJump(JumpAnimation.M_SaltoForward);
        // Returns to idle after 0.3 s, which limits how long the flip plays.
        LeanTween.delayedCall(0.3f, () => { MainScreenPlayer.AnimationController.PlayIdle(); });
    }

    public override void OnSwipeUp()
    {
        MainScreenPlayer.AnimationController.PlayJump(JumpAnimation.M_SaltoBackward);
        LeanTween.delayedCall(0.3f, () => { MainScreenPlayer.AnimationController.PlayIdle(); });
    }
}
