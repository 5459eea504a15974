/*
 * Runs one gameplay session. It keeps a per-mode controller for each GameMode and forwards room
 * and network callbacks to the controller chosen by the current GameData. It also drives a
 * Simulator and turns that simulator's events into animations, sounds, counters and screen
 * updates. JoinGameMode must come first, because it creates the GameData and Simulator that the
 * other members read; BuildMap and ball registration then fill that data before SetupSimulator and
 * OnGameStart run. While a game runs, Update advances the simulation and LateUpdate places each
 * ball on a circle around MapAxis from its angle and height. Finishing balls are tweened into
 * result slots on the final floor, and OnFinishGame destroys the balls and clears the GameData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class GameSceneController : SceneController, INoticeListener<SimulatorEvent>
{
    public ProgressScreen ProgressScreen;

    public SpriteRenderer BgFinish;
    /// <summary>
    /// Seconds for the finish backdrop to fade in once the local ball completes the second-to-last
    /// floor.
    /// </summary>
    public float BgFinishAnimationTime = 0.4f;
    /// <summary>
    /// Total length in seconds of the tween that carries a finished ball to its result slot;
    /// PositioningTime and MagnitudeChangeTime are measured against it.
    /// </summary>
    public float FinalJumpTime = 1.5f;
    /// <summary>
    /// Seconds into the final jump at which the ball reaches the slot's angle; with the defaults of
    /// 0.5 out of 1.5, the angle arrives at one third of the tween.
    /// </summary>
    public float PositioningTime = 0.5f;
    public float FinalCameraAnimTime = 1.0f;
    /// <summary>
    /// Seconds at the end of the final jump during which the ball's distance from the axis moves to
    /// the slot's distance.
    /// </summary>
    public float MagnitudeChangeTime = 0.2f;
    public LeanTweenType AnimationEaseType;
    
    public InputController InputController;
    public UltimateController UltimateController;
    public PhotonController PhotonController;
    public MapGenerator MapGenerator;
    public MapBuilder MapBuilder;
    public Transform MapAxis;
    public MainCameraController MainCameraController;
    public ParticleAttractor ParticleAttractor;
    
    public AbstractGameModeController[] GameModeControllers;
    
    /// <summary>
    /// Filled in Start from the inspector array; every forwarding method looks up the active
    /// controller here by _gameData.GameMode.
    /// </summary>
    private readonly Dictionary<GameMode, AbstractGameModeController> _gameModeControllers = new Dictionary<GameMode, AbstractGameModeController>();

    [Header("Simulator parameters")]
    public float Gravity = -12f;
    public float FloorHeight = -2f;
    public float MaxSpeedPerSec = -20f;
    public float DestroyerPos = 7.5f;
    public float DestroyerSpeed = -1f;
    public float DestroyerDelaySec = 1.0f;
    
    /// <summary>
    /// Horizontal distance of a ball from MapAxis during play, used by CalculateBallPos as the
    /// default radius.
    /// </summary>
    public float BallDistanceToAxis = 0.92f;
    public float BallAngleStep = 90;

    /// <summary>
    /// _onSimulation gates the per-frame simulation and ball placement; _handleInput gates drag and
    /// double-click, and is cleared earlier, as soon as the local ball finishes.
    /// </summary>
    private bool _onSimulation = false;
    private bool _handleInput = false;
    
    private GameData _gameData;

    /// <summary>
    /// Mode controllers are registered by their GameMode, so Dictionary.Add throws if two of them
    /// share a mode.
    /// </summary>
    private void Start()
    {
        for (var i = 0; i < GameModeControllers.Length; i++)
        {
            _gameModeControllers.Add(GameModeControllers[i].GameMode, GameModeControllers[i]);
        }
        LoadingScreen.Show();
        
        GameManager.Instance.ConnectToPlayFab();
        PlayTheme();
    }

    public override void PlayTheme()
    {
        GameManager.Instance.AudioManager.PlayGameplayTheme();
    }

    /// <summary>
    /// Takes over the room as master: the mode controller fills empty places with bots and rechecks
    /// whether the game can start. SimulatorData that already exists is flagged as master; if
    /// SetupSimulator has not run yet, its isMaster argument sets the flag instead.
    /// </summary>
    public void SwitchToMaster()
    {
        var gameModeController = _gameModeControllers[_gameData.GameMode];
        gameModeController.CompleteRoomWithBots(_gameData);
        gameModeController.CheckGameStart();
        if (_gameData.SimulatorData != null)
        {
            _gameData.SimulatorData.Master = true;
        }
    }

    /// <summary>
    /// Loads the wallet display before joining the mode stored on GameManager.
    /// </summary>
    public override void OnSceneReady()
    {
        InventoryViewController.Instance.SetupCurrencies(GameManager.Instance.PlayerManager.PlayerData.Currencies);
        JoinGameMode(GameManager.Instance.GameMode);
    }

    /// <summary>
    /// Every join starts from a fresh GameData and Simulator, so nothing from an earlier session
    /// carries over; the mode must have been registered in Start or the lookup throws.
    /// </summary>
    public void JoinGameMode(GameMode gameMode)
    {
        _gameData = new GameData();
        _gameData.GameMode = gameMode;
        
        ResetSimulatior();
        print("JoinGameMode");
        _gameModeControllers[gameMode].ConnectToGameServer();
    }

    public void CancelGameMode()
    {
        var gameModeController = _gameModeControllers[_gameData.GameMode];
        gameModeController.OnCancel(_gameData);
    }

    /// <summary>
    /// Example: botId 3 gives "Bot_3".
    /// </summary>
    public string GetBotName(int botId)
    {
        return "Bot_" + botId;
    }

    /// <summary>
    /// The On... callbacks from here down forward network room events to the active mode controller
    /// together with the shared GameData.
    /// </summary>
    public void OnConnectedToGameServer()
    {
        _gameModeControllers[_gameData.GameMode].OnConnectedToGameServer(_gameData);
    }
    
    public void OnJoinedGameRoom()
    {
        _gameModeControllers[_gameData.GameMode].OnJoinedGameRoom(_gameData);
    }

    public void OnOtherJoinedGameRoom()
    {
        _gameModeControllers[_gameData.GameMode].OnOtherJoinedGameRoom(_gameData);
    }

    public void OnGameRoomFull()
    {
        _gameModeControllers[_gameData.GameMode].OnGameRoomFull(_gameData);
    }

    public void OnGameRoomNotFound()
    {
        _gameModeControllers[_gameData.GameMode].OnGameRoomNotFound(_gameData);
    }

    public void OnPlayerReadyToStart(int playerId)
    {
        _gameModeControllers[_gameData.GameMode].OnPlayerReadyToStart(playerId, _gameData);
    }

    /// <summary>
    /// The ball is taken out of GameData before its view is destroyed, so later loops over Balls no
    /// longer see it.
    /// </summary>
    public void OnPlayerLeaveRoom(int playerId)
    {
        var playerBall = GetBall(playerId); 
        _gameData.RemoveBall(playerBall);
        playerBall.Destroy();
        _gameModeControllers[_gameData.GameMode].OnPlayerLeaveRoom(playerId, _gameData);
    }

    /// <summary>
    /// The ball stays in GameData, flagged as disconnected; only a started game rechecks whether
    /// everyone is done and reports the nickname.
    /// </summary>
    public void MarkPlayerAsDisconected(int playerId)
    {
        var player = GetBall(playerId);
        player.BallData.Disconnected = true;

        if (_gameData.RoomState == GameRoomState.Started)
        {
            _gameData.Simulator.CheckGameFinish();
            ProgressScreen.OnBallDisconnected(player.Nickname);
        }
    }
    
    public void OnRoomReadyToStart(double startTime)
    {
        _gameModeControllers[_gameData.GameMode].OnRoomReadyToStart(startTime, _gameData);
    }

    public void OnPlayerDisconected(int playerId)
    {
        _gameModeControllers[_gameData.GameMode].OnPlayerDisconected(playerId, _gameData);
    }

    /// <summary>
    /// Order matters: ball views are aligned and nicknames hidden before the simulator starts, and
    /// the flags that let Update and input run are set only after Simulator.Start.
    /// </summary>
    public void OnGameStart()
    {
        _gameModeControllers[_gameData.GameMode].OnGameStart(_gameData);
        GameManager.Instance.AnalyticsManager.OnGameStart(_gameData);
        UltimateController.OnGameStart(_gameData.Simulator, _gameData.MyBall);
        MainCameraController.OnGameStart(_gameData.MyBall);
        foreach (var ball in _gameData.Balls)
        {
            ball.SyncBodyRotation();
            ball.NicknameObj.Hide();
        }

        MapBuilder.OnGameStart();
        _gameData.Simulator.Start();
        _onSimulation = true;
        _handleInput = true;
        
        InputController.OnGameStart();
    }

    /// <summary>
    /// Seeds Unity's global random generator just before generation, so any UnityEngine.Random
    /// calls the generator makes draw the same sequence for the same seed and template.
    /// </summary>
    public void BuildMap(int randomSeed, MapTemplate mapTemplate)
    {
        Random.InitState(randomSeed);
        _gameData.Map = MapGenerator.GenerateMap(mapTemplate);
        
        MapBuilder.Build(_gameData, FloorHeight); 
    }

    /// <summary>
    /// Creates the simulator and subscribes this controller, the map view, the camera and the
    /// network RPC controller to its events.
    /// </summary>
    private void ResetSimulatior()
    {
        var simulator = new Simulator();
        simulator.AddListener(this);
        simulator.AddListener(MapBuilder);
        simulator.AddListener(MainCameraController);
        simulator.AddListener(PhotonController.PhotonRpcController);
        
        _gameData.Simulator = simulator;
    }

    public void SetupSimulator(bool isMaster)
    {
        print("SetupSimulator");
        // The BallData array follows the order of _gameData.Balls; the map must already be built
        // and the balls registered, because both go into SimulatorData here.
        var balls = new BallData[_gameData.Balls.Count];
        for (int i = 0; i < _gameData.Balls.Count; i++)
        {
            balls[i] = _gameData.Balls[i].BallData;
        }

        _gameData.SimulatorData = new SimulatorData(_gameData.Map, balls, GetEffectConfigs(), isMaster,
            Gravity, FloorHeight, MaxSpeedPerSec, DestroyerPos, DestroyerSpeed, DestroyerDelaySec);
        _gameData.Simulator.Setup(_gameData.SimulatorData);
    }
    
    /// <summary>
    /// Builds one entry per effect config, keyed by its type, holding the version adjusted for the
    /// current character; two configs with the same type would make Add throw.
    /// </summary>
    private Dictionary<EffectType, EffectConfig> GetEffectConfigs()
    {
        var playerManager = GameManager.Instance.PlayerManager;
        var effectConfigs = playerManager.EffectConfigs;
        Dictionary<EffectType, EffectConfig> dict = new Dictionary<EffectType, EffectConfig>();
        foreach (var effectConfig in effectConfigs)
        {
            dict.Add(effectConfig.Type, playerManager.GetCurrentCharacterEffectConfig(effectConfig));
        }

        return dict;
    }

    /// <summary>
    /// Stops simulation and map updates but keeps GameData, unlike OnFinishGame.
    /// </summary>
    public void OnGameStop()
    {
        _onSimulation = false;
        MapBuilder.OnGameStop();
    }
    
    /// <summary>
    /// The mode controller sees the GameData before CleanupGame clears it. The finish backdrop's
    /// running tweens are cancelled and it fades out over 0.1 s, and the room connection is closed
    /// last.
    /// </summary>
    public void OnFinishGame()
    {
        _onSimulation = false;
        _gameModeControllers[_gameData.GameMode].OnFinishGame(_gameData);
        LeanTween.cancel(BgFinish.gameObject);
        LeanTween.alpha(BgFinish.gameObject, 0, 0.1f);
        CleanupGame();
        ProgressScreen.OnGameFinish();
        MapBuilder.OnGameStop();
        PhotonController.Disconnect();
    }

    /// <summary>
    /// Leaves _gameData null, so any later call that reads it needs a new JoinGameMode first.
    /// </summary>
    private void CleanupGame()
    {
        foreach (var ball in _gameData.Balls)
        {
            // Unity's bool conversion skips balls whose objects were already destroyed.
            if (ball)
            {
                Destroy(ball.gameObject);
            }
        }

        MapBuilder.CleanupLevel();
        _gameData = null;
    }

    /// <summary>
    /// Advances the simulation by the frame time while a game runs.
    /// </summary>
    private void Update()
    {
        if (_onSimulation)
        {
            _gameData.Simulator.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Runs after Update so the views read this frame's simulated angles and heights; the camera
    /// follows the local ball's angle only until that ball finishes.
    /// </summary>
    private void LateUpdate()
    {
        if (_onSimulation)
        {
            UpdateBalls();
            
            var ballData = _gameData.MyBall.BallData;
            if (!ballData.Finished)
            {
                var myBallAngle = ballData.Angle;
                MainCameraController.UpdateAngle(myBallAngle);
            }

            MapBuilder.UpdateView();
        }
    }

    private void UpdateBalls()
    {
        foreach (var ball in _gameData.Balls)
        {
            UpdateBall(ball);
        }
    }

    /// <summary>
    /// Finished balls are skipped so this placement does not overwrite the finish tween that moves
    /// them. Other balls get a position on their circle, a yaw from their angle and a progress
    /// value for the bar.
    /// </summary>
    private void UpdateBall(PlayerController player)
    {
        if (player.BallData.Finished)
        {
            return;
        }
        player.transform.position = CalculateBallPos(player.BallData.Angle, player.BallData.Y);
        
        player.transform.rotation = CalculateBallRotation(player.BallData.Angle, player.transform.rotation.eulerAngles.x, player.InertiaAngle);
        ProgressScreen.GameProgressBar.UpdateProgress(player.BallId, CalculatePlayerProgress(player.BallData.Y, _gameData.SimulatorData));
    }

    /// <summary>
    /// Keeps the current pitch, sets yaw to the ball's angle plus its inertia offset and zeroes
    /// roll; for angle 90 the direction is +X and the yaw is 90.
    /// </summary>
    public Quaternion CalculateBallRotation(float angle, float currentXRotation = 0, float inertiaAngle = 0)
    {
        var ballDirection = AngleToDirection(angle);

        var lookDirection = Quaternion.LookRotation(ballDirection).eulerAngles;
        var rotation = new Vector3(currentXRotation, lookDirection.y + inertiaAngle, 0);
        
        return  Quaternion.Euler(rotation);
    }
    
    /// <summary>
    /// The overloads narrow step by step: angle to horizontal direction, height to the point on
    /// MapAxis at that height, then point plus direction times radius. Example with MapAxis at x 0
    /// and z 0: angle 0, y -3 and radius 0.92 give (0, -3, 0.92).
    /// </summary>
    public Vector3 CalculateBallPos(float angle, float y)
    {
        return CalculateBallPos(angle, y, BallDistanceToAxis);
    }
    
    public Vector3 CalculateBallPos(float angle, float y, float magnitude)
    {
        var ballDirection = AngleToDirection(angle); 
        return CalculateBallPos(ballDirection, y, magnitude);
    }
    
    public Vector3 CalculateBallPos(Vector3 ballDirection, float y, float magnitude)
    {
        var rotationPoint = GetRotationPoint(y);
        return CalculateBallPos(ballDirection, rotationPoint, magnitude);
    }
    
    public Vector3 CalculateBallPos(Vector3 ballDirection, Vector3 rotationPoint, float magnitude)
    {
        return rotationPoint + ballDirection * magnitude; 
    }
    
    /// <summary>
    /// Point on the vertical line through MapAxis at the given height; only the axis's x and z are
    /// used.
    /// </summary>
    private Vector3 GetRotationPoint(float y)
    {
        return new Vector3(MapAxis.position.x, y, MapAxis.position.z);
    }

    /// <summary>
    /// Turns Vector3.forward about Y by the angle in degrees: 0 gives +Z and 90 gives +X.
    /// </summary>
    public static Vector3 AngleToDirection(float angle)
    {
        return Quaternion.Euler(0, angle, 0) * Vector3.forward;
    }
    
    /// <summary>
    /// Inverse of AngleToDirection, returned as Unity's Euler yaw in the 0 to 360 range.
    /// </summary>
    public static float DirectionToAngle(Vector3 direction)
    {
        return Quaternion.LookRotation(direction).eulerAngles.y;
    }

    /// <summary>
    /// Measures the angle of a world point around MapAxis at the point's own height, so the
    /// direction has no vertical part.
    /// </summary>
    public float PointToAngle(Vector3 point)
    {
        var rotationPoint = GetRotationPoint(point.y);
        var direction = point - rotationPoint;
        return DirectionToAngle(direction);
    }

    /// <summary>
    /// Drag input turns the local ball in the simulator by the given angle, and the ball's view
    /// then reacts to the same turn.
    /// </summary>
    public void RotateLevel(float angle)
    {
        _gameData.Simulator.RotateBall(_gameData.MyBall.BallId, angle);
        
        _gameData.MyBall.OnMapRotated(angle);
    }

    /// <summary>
    /// Simulator events carry their values by index: 0 is the ball id, 1 is a floor index or effect
    /// type, and 2 is the sector type on collisions.
    /// </summary>
    public void Notify(SimulatorEvent type, EventData data)
    {
        switch (type)
        {
            case SimulatorEvent.EffectStart:
                ProcessEffectStart(data, data.Get<int>(0));
                break;
            case SimulatorEvent.EffectEnd:
                ProcessEffectEnd(data);
                break;
            case SimulatorEvent.UltimateReady:
                if (IsMyBall(data.Get<int>(0)))
                {
                    UltimateController.OnUltimateReady();
                    
                    // Only the local ball's ultimate is shown; the map animates a pickup from
                    // floor index 1 toward the ultimate button.
                    MapBuilder.OnUltimateGet(data.Get<int>(1), 
                        ProgressScreen.UltimateButtonWorldPos,
                        UltimateController.ViewDelayBeforeUltimateReady);
                    // The particles of that floor's first satellite, if it has any, are handed to
                    // the attractor.
                    var floor = _gameData.Floors[data.Get<int>(1)];
                    var particle = floor.Sattelites[0].Particles;
                    if (particle != null)
                    {
                        ParticleAttractor.SetParticle(particle);
                    }
                }
                break;
            case SimulatorEvent.FloorCompleted:
                int ballId = data.Get<int>(0);
                if (IsMyBall(ballId))
                {
                    int floorIndex = data.Get<int>(1);

                    // The visible zone moves to the floor after the completed one.
                    MapBuilder.UpdateVisibleZone(floorIndex + 1);

                    // The final floor is the last entry of Floors, so the one before it is the
                    // last floor to complete. With 10 floors, completing index 8 triggers the
                    // backdrop fade and the finish analytics.
                    bool isLastFloor = floorIndex >= _gameData.Floors.Length - 2;
                    if (isLastFloor)
                    {                                              
                        LeanTween.alpha(BgFinish.gameObject, 1, BgFinishAnimationTime);
                        GameManager.Instance.AnalyticsManager.OnLevelFinish(GetPlayerPosition(GetBall(ballId), _gameData.Balls), _gameData);
                    }
                }

                // The local ball's place is recomputed whenever any ball completes a floor,
                // because another ball passing it changes that place. The completing ball plays
                // its fly animation unless it is in rocket mode.
                var myPosition = GetPlayerPosition(GetBall(_gameData.MyBall.BallId), _gameData.Balls);
                ProgressScreen.GameProgressBar.UpdatePosition(_gameData.MyBall.BallId, myPosition);
                var player = GetBall(ballId);
                if (!player.BallData.InRocketMode)
                {
                    player.AnimationController.PlayFly();
                }
                break;
            case SimulatorEvent.OnSectorCollision:
                ProcessOnSectorCollision(data.Get<FloorSectorType>(2), data.Get<int>(0));
                break;
            case SimulatorEvent.FinishGame:
                // The simulation stops, disconnected players get their result rows, and OnGameStop
                // halts map updates while GameData is kept.
                _onSimulation = false;
                ShowDisconnectedPlayersResults();
                OnGameStop();
                break;
        }
    }

    /// <summary>
    /// Gives every disconnected ball a result row with the largest int as its place and a fixed
    /// label instead of a time.
    /// </summary>
    private void ShowDisconnectedPlayersResults()
    {
        foreach (var ball in _gameData.Balls)
        {
            if (ball.BallData.Disconnected)
            {
                ProgressScreen.OnBallFinish(false, ball.Nickname, int.MaxValue, "DSCNCTD");
            }
        }
    }

    /// <summary>
    /// Place is one plus the number of other balls lower than this one. Example: Y -10 against
    /// others at -12 and -5 gives place 2; balls at an equal height do not push the place back.
    /// </summary>
    private int GetPlayerPosition(PlayerController player, List<PlayerController> allBalls)
    {
        float playerY = player.BallData.Y;
        int position = 1;
        foreach (var ball in allBalls)
        {
            if (ball == player)
            {
                continue;
            }

            if (ball.BallData.Y < playerY)
            {
                position++;
            }
        }
        return position;
    }

    /// <summary>
    /// Fraction of the way down: Y -30 with BottomYPos -60 gives 0.5.
    /// </summary>
    private float CalculatePlayerProgress(float playerY, SimulatorData simulatorData)
    {
        return playerY / simulatorData.BottomYPos;
    }

    /// <summary>
    /// Chooses the animation and sound for a landing. On normal sectors a torpedo ball breaks
    /// through with no jump, while other balls jump with a sound chosen by whether gravity mode is
    /// on. Glue plays a sound only under gravity mode, bonus sectors add a coin for the local ball,
    /// and only the local ball's collisions are counted.
    /// </summary>
    private void ProcessOnSectorCollision(FloorSectorType sectorType, int ballId)
    {
        PlayerController ball = GetBall(ballId);
        switch (sectorType)
        {
            case FloorSectorType.Neutrall:
            case FloorSectorType.Destroyable:
            case FloorSectorType.Stone:
                if (ball.BallData.EffectApplied(EffectType.Torpedo))
                {
                    if (IsMyBall(ballId))
                    {
                        GameManager.Instance.AudioManager.PlayLandingBreak();
                    }
                }
                else
                {
                    ball.AnimationController.PlayJump();
                    if (IsMyBall(ballId))
                    {
                        if (ball.BallData.EffectApplied(EffectType.Gravity))
                        {
                            GameManager.Instance.AudioManager.PlayLandingNormal();
                        }
                        else
                        {
                            GameManager.Instance.AudioManager.PlayLanding(sectorType);
                        }
                    }
                }
                // Landing is reported for these three sector types whether the ball jumped or
                // broke through.
                ball.OnLanding();
                break;
            case FloorSectorType.Glue:
                if (IsMyBall(ballId))
                {
                    if (ball.BallData.EffectApplied(EffectType.Gravity))
                    {
                        GameManager.Instance.AudioManager.PlayLandingNormal();
                    }
                }
                break;
            case FloorSectorType.Bonus:
                if (IsMyBall(ballId))
                {
                    // The coin count lives in GameData; OnInventoryUpdated then refreshes the
                    // wallet view from the player's stored currencies.
                    _gameData.CollectedCoins++;
                    OnInventoryUpdated();
                    
                    GameManager.Instance.AudioManager.PlayCoinGet();
                }
                break;
            case FloorSectorType.Finish:
                if (IsMyBall(ballId))
                {
                    GameManager.Instance.AudioManager.PlayFinish();
                }
                break;
        }

        if (IsMyBall(ballId))
        {
            CountCollisions(sectorType);
        }
    }

    /// <summary>
    /// Tallies the local ball's hits per sector type; Bonus and Finish are not counted, and Portal
    /// is counted here even though the landing handler has no Portal case.
    /// </summary>
    private void CountCollisions(FloorSectorType sectorType)
    {
        switch (sectorType)
        {
            case FloorSectorType.Neutrall:
                _gameData.NeutralCount++;
                break;
            case FloorSectorType.Destroyable:
                _gameData.DestroyableCount++;
                break;
            case FloorSectorType.Glue:
                _gameData.GlueCount++;
                break;
            case FloorSectorType.Stone:
                _gameData.StoneCount++;
                break;
            case FloorSectorType.Portal:
                _gameData.PortalCount++;
                break;
        }
    }

    /// <summary>
    /// Starts the matching mode on the ball's view. Torpedo, Ghost and Gravity each add one to the
    /// local player's UltimateCount. Portal affects only the local view, revealing floors from the
    /// one at the ball's current height.
    /// </summary>
    private void ProcessEffectStart(EventData data, int ballId)
    {
        EffectType effectType = data.Get<EffectType>(1);
        switch (effectType)
        {
            case EffectType.Rocket:
                GetBall(ballId).StartRocketMode();
                if (IsMyBall(ballId))
                {
                    GameManager.Instance.AudioManager.PlayRocketMode();
                }

                break;
            case EffectType.Torpedo:
                GetBall(ballId).StartTorpedoMode();
                
                if (IsMyBall(ballId))
                {
                    _gameData.UltimateCount += 1;
                }
                break;
            case EffectType.Portal:
                if (IsMyBall(ballId))
                {
                    MapBuilder.UpdateVisibleZone(_gameData.Simulator.PosToFloorIndex(_gameData.MyBall.BallData.Y));
                    GameManager.Instance.AudioManager.PlayPortal();
                }
                break;
            case EffectType.Glue:
                GetBall(ballId).StartOnGlue();
                if (IsMyBall(ballId))
                {
                    GameManager.Instance.AudioManager.PlayLandingGlue();
                }
                break;
            case EffectType.Ghost:
                GetBall(ballId).StartGhostMode();
                
                if (IsMyBall(ballId))
                {
                    _gameData.UltimateCount += 1;
                }
                break;
            case EffectType.Gravity:
                GetBall(ballId).StartGravityMode();
                
                if (IsMyBall(ballId))
                {
                    _gameData.UltimateCount += 1;
                }
                break;
        }
    }
    
    /// <summary>
    /// Reverses the modes started by ProcessEffectStart; Portal has no end case. A rocket ending
    /// plays the break sound for the local ball.
    /// </summary>
    private void ProcessEffectEnd(EventData data)
    {
        var ballId = data.Get<int>(0);
        var ball = GetBall(ballId);
        EffectType effectType = data.Get<EffectType>(1);
        switch (effectType)
        {
            case EffectType.Rocket:
                ball.StopRocketMode();
                if (IsMyBall(ballId))
                {
                    GameManager.Instance.AudioManager.PlayLandingBreak();
                }
                break;
            case EffectType.Torpedo:
                ball.StopTorpedoMode();
                break;
            case EffectType.Glue:
                ball.StopOnGlue();
                break;
            case EffectType.Ghost:
                ball.StopGhostMode();
                break;
            case EffectType.Gravity:
                ball.StopGravityMode();
                break;
        }
    }

    /// <summary>
    /// Reads MyBall, so the local ball must be registered first.
    /// </summary>
    private bool IsMyBall(int ballId)
    {
        return ballId == _gameData.MyBall.BallId;
    }
    
    /// <summary>
    /// The dictionary indexer throws for an id not present in BallIdToBall.
    /// </summary>
    public PlayerController GetBall(int ballId)
    {
        return _gameData.BallIdToBall[ballId];
    }

    /// <summary>
    /// Registering the local ball also hands it to the camera and hides the loading screen; the
    /// mode controller is told when the ball count equals MaxPlayers.
    /// </summary>
    public void RegisterNewBall(PlayerController playerController, bool isMyBall)
    {
        _gameData.AddBall(playerController);

        if (isMyBall)
        {
            _gameData.MyBall = playerController;
            MainCameraController.BeforeGameStart(playerController);
            LoadingScreen.Hide();
        }
        
        if (_gameData.MaxPlayers == _gameData.Balls.Count)
        {
            _gameModeControllers[_gameData.GameMode].OnAllPlayersInstantiated(_gameData);
        }
    }

    public Color GetBallColor(int ballId)
    {
        return GetBallColor(GetBall(ballId));
    }

    /// <summary>
    /// Reads the color of the ball body's material.
    /// </summary>
    public Color GetBallColor(PlayerController ball)
    {
        return ball.Body.Body.material.color;
    }
    
    public void OnSectorsDestroyed(bool networkEvent, int floorIndex, int sectorIndex, int sectorsAmount)
    {
        _gameData.Simulator.OnSectorsDestroyed(networkEvent, floorIndex, sectorIndex, sectorsAmount);
    }

    /// <summary>
    /// Rounds to milliseconds and keeps finish times strictly increasing: if the result is not
    /// later than the last recorded time, it becomes that time plus 0.001 to 0.009. Example: last
    /// 12.345 and input 12.3449, which rounds to 12.345, is moved to about 12.35.
    /// </summary>
    public float NormalizeGameTime(int ballId, float gameTime)
    {
        gameTime = (float)System.Math.Round(gameTime, 3);
        var lastGameTime = _gameData.GetLastTime();
        if (gameTime <= lastGameTime)
        {
            gameTime = lastGameTime + Random.Range(0.001f, 0.009f);
        }

        return gameTime;
    }

    /// <summary>
    /// Records the time, then shows a result row with a zero-based place from GetResultPosition;
    /// the local player's finish is also passed to the mode controller.
    /// </summary>
    public void CorrectFinishingData(int ballId, float gameTime)
    {
        _gameData.AddTime(ballId, gameTime);
        var ball = GetBall(ballId);
        var isMyBall = IsMyBall(ballId);
        ProgressScreen.OnBallFinish(isMyBall, ball.Nickname, _gameData.GetResultPosition(ball.BallId) - 1, TimeUtils.FormatGameTime(gameTime));

        if (isMyBall)
        {
            _gameModeControllers[_gameData.GameMode].OnMyPlayerFinishGame(_gameData);
        }
    }
    
    /// <summary>
    /// The local ball loses input and the gameplay panel. Each finishing ball shows a full progress
    /// bar and no place marker while it is tweened to its slot.
    /// </summary>
    public void OnBallFinished(int ballId, float gameTime)
    {
        _gameData.Simulator.Finish(true, ballId, gameTime);
        
        var isMine = IsMyBall(ballId);
        var ball = GetBall(ballId);
        
        if (isMine)
        {
            ProgressScreen.HideGameplayPanel();
            _handleInput = false;
        }
        
        MoveBallToResultPositionNew(ball, isMine);
        ProgressScreen.GameProgressBar.UpdateProgress(ballId, 1);
        ProgressScreen.GameProgressBar.HidePosition(ballId);
    }

    /// <summary>
    /// Tweens a finished ball over FinalJumpTime from its play circle to a result slot on the final
    /// floor, chosen by how many finish times are already recorded.
    /// </summary>
    private void MoveBallToResultPositionNew(PlayerController ball, bool isMyBall)
    {
        ball.AnimationController.PlayFly();
        FinalFloor lastFloor = (FinalFloor) _gameData.Floors.Last();
        var resultsAmount = _gameData.FinishTimes.Count;
        var resultPosition = lastFloor.ResultPositions[resultsAmount];
        
        float startAngle = ball.BallData.Angle;
        // The angle change is wrapped only on the negative side: from 350 to 10 the raw -340
        // becomes 20, so the ball turns the short way across 0.
        float angleDx = PointToAngle(resultPosition.position) - startAngle;
        var hasRotationThroughBorder = false;
        if (angleDx < -180)
        {
            angleDx = 360 + angleDx;
            hasRotationThroughBorder = true;
        }

        // For the local ball the camera swings toward slot 0, wrapped the same way as the ball.
        var cameraAngleDx = 0f;
        if (isMyBall)
        {
            var cameraResultPostion = lastFloor.ResultPositions[0];
            var cameraAngle = PointToAngle(cameraResultPostion.position);
            cameraAngleDx = cameraAngle - startAngle;
            if (hasRotationThroughBorder)
            {
                cameraAngleDx = 360 + cameraAngleDx;
            }
            MainCameraController.OnFinishing(PositioningTime);
        }

        // The radius goes from the play circle to the slot's horizontal distance from the axis.
        float startMagnitude = BallDistanceToAxis;
        float endMagnitude = Vector3.Distance(GetRotationPoint(resultPosition.position.y), resultPosition.position);
        float magnitudeDx = endMagnitude - startMagnitude;

        // Height falls linearly toward slot 0's height and is clamped there, so later slots never
        // pull the ball below it.
        float yStartPos = ball.transform.position.y;
        float minYPos = lastFloor.ResultPositions[0].position.y;
        float yDx = minYPos - yStartPos;

        // Progress fractions with the defaults: positioning ends at 0.5/1.5 = 0.333, and the
        // radius starts changing at (1.5-0.2)/1.5 = 0.867, spanning the remaining 0.133.
        float positioningProgress = Mathf.Min(PositioningTime / FinalJumpTime, 1f);
        float magnitudeChangeStartJump = FinalJumpTime - MagnitudeChangeTime;
        float magnituedProgressStart = Mathf.Min(magnitudeChangeStartJump / FinalJumpTime, 1f);

        float magnituedProgress = 1 - magnituedProgressStart;

        LeanTween.value(0, 1, FinalJumpTime).setOnUpdate((float progress) =>
        {
            // Unity's null check catches a ball destroyed mid-tween, for example by CleanupGame.
            if (ball == null)
            {
                return;
            }

            float positioningAnimProgress =  Mathf.Min(progress / positioningProgress, 1);

            var angle = startAngle + positioningAnimProgress * angleDx;

            var magnitude = progress <= magnituedProgressStart
                ? startMagnitude
                : startMagnitude + (progress - magnituedProgressStart) / magnituedProgress * magnitudeDx;

            var y = yStartPos + yDx * progress;
            y = Mathf.Max(y, minYPos);
            
            ball.transform.position = CalculateBallPos(angle, y, magnitude); 
            ball.transform.rotation = CalculateBallRotation(angle, ball.transform.rotation.eulerAngles.x, ball.InertiaAngle);

            if (isMyBall)
            {
                MainCameraController.UpdateAngle(startAngle + positioningAnimProgress * cameraAngleDx);
            }
        }).setOnComplete(() =>
            {
                if (ball != null)
                {
                    ball.OnLanding();
                    PlayFinalAnimation(ball, isMyBall);
                }
            }
        ).setEase(AnimationEaseType);

    }

    /// <summary>
    /// A negative place means the result is not known yet, so the call repeats every second on the
    /// ball's object until it is. First place plays the win animation and others idle. The ball
    /// then moves over 0.1 s to the slot of its actual place, and the local player sees the results
    /// panel and the final camera move.
    /// </summary>
    private void PlayFinalAnimation(PlayerController ball, bool isMyBall)
    {
        var resultPosition = _gameData.GetResultPosition(ball.BallId) - 1;
        if (resultPosition >= 0)
        {
            if (resultPosition == 0)
            {
                ball.AnimationController.PlayWin();
            }
            else
            {
                ball.AnimationController.PlayIdle();
            }

            FinalFloor lastFloor = (FinalFloor) _gameData.Floors.Last();
            if (isMyBall)
            {
                ProgressScreen.ShowResultsPanel();
                
                MainCameraController.OnFinalFloor(lastFloor.ResultPositions[0], FinalCameraAnimTime);
            }
            LeanTween.move(ball.gameObject, lastFloor.ResultPositions[resultPosition].position, 0.1f);
        }
        else
        {
            LeanTween.delayedCall(ball.gameObject, 1f, () =>
            {
                PlayFinalAnimation(ball, isMyBall);
            });
        }
        
    }

    /// <summary>
    /// Both inputs are ignored until OnGameStart and again after the local ball finishes.
    /// </summary>
    public override void OnDragX(float dragDx)
    {
        if (_handleInput)
        {
            RotateLevel(dragDx);    
        }
    }
    
    public override void OnDoubleClick()
    {
        if (_handleInput)
        {
            UltimateController.Activate();    
        }
    }

    public void MoveToMainScreen()
    {
        LoadingScreen.Show();
        GameManager.Instance.LoadMainScreen();
    }

    public PlayerController GetMyBall()
    {
        return _gameData.MyBall;
    }

    public override void OnInventoryUpdated()
    {
        InventoryViewController.Instance.UpdateCurrencies(GameManager.Instance.PlayerManager.PlayerData.Currencies);
    }
}
