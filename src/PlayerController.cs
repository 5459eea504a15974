/*
 * A ball in the race, or the hero on the main menu. Setup, called by the CreatePlayer RPC, dresses
 * the body in the sent skin, makes the ball's simulator data and registers the ball with the game
 * scene. Balls that this client simulates (mine, and the bots while I am master) send their
 * position to the others; the rest take theirs from the network.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public PlayerBody Body;
    public PlayerAnimationController AnimationController;
    public InGameHeroName NicknameObj;

    [Header("Effects")]
    public GameObject RocketFx;
    public GameObject TorpedoFx;
    public GameObject GlueFx;
    public GameObject GhostFx;
    public GameObject GravityFx;
    public ParticleSystem LandingFx;

    [Header("Inertia")]
    public float InertiaPerDegree = 0.5f;
    public float MaxInertiaAngle = 30f;
    public float InertiaRecoverySpeed = 90f;

    internal int BallId;
    internal BallData BallData;
    internal string Nickname;
    internal float InertiaAngle;

    private GameSceneController _gameSceneController;
    private bool _isMine;
    private float _sentY;
    private float _sentAngle;

    public void Setup(int ballId, bool isBot, int roomSlotIndex, float angle, PlayerSkinCharacter skinCharacter,
        int skinTextureIndex, int skinColorIndex, int accessoryIndex, int trailIndex,
        IdleAnimation idleAnimation, JumpAnimation jumpAnimation, WinAnimation winAnimation)
    {
        var gameManager = GameManager.Instance;
        _gameSceneController = (GameSceneController) SceneController.Instance;
        // _isMine decides whether the ball sends its position and, through Online, whether it
        // takes positions from the network.
        _isMine = ballId == PhotonNetwork.player.ID;

        var template = gameManager.SkinManager.GetCharacterSkin(skinCharacter);
        var skin = new PlayerSkin(template, skinTextureIndex, skinColorIndex, accessoryIndex, trailIndex,
            idleAnimation, jumpAnimation, winAnimation);
        gameManager.SkinManager.UpdateBodySkin(Body, skin);

        BallId = ballId;
        // Online is set for every ball that is not mine, bots included. OnGetNetworkPos applies
        // network positions only to these balls.
        BallData = new BallData(ballId, template.UltimateType)
        {
            Angle = angle,
            Bot = isBot,
            Online = !_isMine
        };
        // Starting the sent values at the initial state keeps SendPosition from sending anything
        // until the ball moves.
        _sentY = BallData.Y;
        _sentAngle = BallData.Angle;

        if (isBot)
        {
            var roomSeed = gameManager.ConfigManager.GetPhotonRoomRandomSeed(PhotonNetwork.room.CustomProperties);
            Nickname = gameManager.PlayerManager.GenerateBotName(roomSeed, ballId);
        }
        else
        {
            var photonPlayer = PhotonPlayer.Find(ballId);
            // A player no longer found in the room falls back to a name made from its id, such as
            // "Player 3".
            Nickname = photonPlayer != null ? photonPlayer.NickName : "Player " + ballId;
        }

        name = "Ball_" + roomSlotIndex;
        NicknameObj.SetText(Nickname);
        _gameSceneController.RegisterNewBall(this, _isMine);
    }

    private void Update()
    {
        // Until Setup runs there is no ball data, so the ball neither straightens nor sends.
        if (BallData == null)
        {
            return;
        }

        // With a recovery speed of 90 and a 0.02 s frame, the step is 1.8 degrees. A lean of 10
        // becomes 8.2, and a lean of -1 snaps to 0 instead of overshooting.
        InertiaAngle = Mathf.Abs(InertiaAngle) <= InertiaRecoverySpeed * Time.deltaTime
            ? 0
            : InertiaAngle - Mathf.Sign(InertiaAngle) * InertiaRecoverySpeed * Time.deltaTime;

        SendPosition();
    }

    private void SendPosition()
    {
        // A bot counts as simulated here only on the master client, because && binds tighter than
        // ||.
        var simulatedHere = _isMine || BallData.Bot && PhotonNetwork.isMasterClient;
        if (!simulatedHere || !PhotonNetwork.inRoom || PhotonNetwork.offlineMode || BallData.Finished)
        {
            return;
        }

        // The floats are compared exactly, so any change is sent, while a ball that has not moved
        // sends nothing in that frame.
        if (BallData.Y == _sentY && BallData.Angle == _sentAngle)
        {
            return;
        }

        _sentY = BallData.Y;
        _sentAngle = BallData.Angle;
        _gameSceneController.PhotonController.PhotonRpcController.SendBallPositionChanged(BallId, BallData.Y, BallData.Angle);
    }

    public void OnGetNetworkPos(float y, float angle)
    {
        // Only balls that are not mine take network positions. Bots count as online on every
        // client, the master included.
        if (!BallData.Online)
        {
            return;
        }

        BallData.Y = y;
        BallData.Angle = angle;
    }

    /// <summary>
    /// The ball leans against the turn of the tower and straightens again over time.
    /// </summary>
    public void OnMapRotated(float angle)
    {
        // The lean goes against the turn. With 0.5 per degree, a turn of 20 degrees adds -10, and
        // the total is held within plus or minus 30.
        InertiaAngle = Mathf.Clamp(InertiaAngle - angle * InertiaPerDegree, -MaxInertiaAngle, MaxInertiaAngle);
    }

    public void SyncBodyRotation()
    {
        // Clears the lean along with the body rotation, so both start from zero.
        Body.transform.localRotation = Quaternion.identity;
        InertiaAngle = 0;
    }

    public void OnLanding()
    {
        if (LandingFx != null)
        {
            LandingFx.Play();
        }
    }

    /// <summary>
    /// Each start plays its mode's animation and each stop returns to the fly animation. Stopping
    /// one mode while another is on therefore still switches to fly.
    /// </summary>
    public void StartRocketMode()
    {
        RocketFx.SetActive(true);
        AnimationController.PlayRocket();
    }

    public void StopRocketMode()
    {
        RocketFx.SetActive(false);
        AnimationController.PlayFly();
    }

    public void StartTorpedoMode()
    {
        TorpedoFx.SetActive(true);
        AnimationController.PlayCannon();
    }

    public void StopTorpedoMode()
    {
        TorpedoFx.SetActive(false);
        AnimationController.PlayFly();
    }

    public void StartOnGlue()
    {
        GlueFx.SetActive(true);
        AnimationController.PlaySticky();
    }

    public void StopOnGlue()
    {
        GlueFx.SetActive(false);
        AnimationController.PlayFly();
    }

    public void StartGhostMode()
    {
        GhostFx.SetActive(true);
    }

    public void StopGhostMode()
    {
        GhostFx.SetActive(false);
    }

    public void StartGravityMode()
    {
        GravityFx.SetActive(true);
    }

    public void StopGravityMode()
    {
        GravityFx.SetActive(false);
    }

    public void Destroy()
    {
        // Calls Unity's static Destroy on the game object, which removes the whole ball at the end
        // of the frame.
        Destroy(gameObject);
    }
}
