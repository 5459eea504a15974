/*
 * Drives one simulated ball toward a chosen floor sector. The bot registers itself as a simulator
 * listener, and Notify answers game start, floor completion, collisions, destroyed sectors on its
 * floor, some effects and a ready ultimate by calling MakeDecision. MakeDecision picks
 * _targetSector and a random aim error from the current floor's sectors. Update runs per frame but
 * acts only when the shared SimulatorData reports Master. It then turns the ball toward that
 * target through Simulator.RotateBall, at a speed MakeDecision adapts to the ball's position
 * relative to the leader.
 */
using System;
using UnityEngine;
using Utils;

public class Bot : INoticeListener<SimulatorEvent>
{
    /// <summary>
    /// Seeded from the ball id in Setup, so a given id always produces the same sequence of offsets
    /// and speed changes.
    /// </summary>
    private System.Random _rnd;
    private Simulator _simulator;
    private BallData _ball;
    private SimulatorData _data;

    private BotConfig _botConfig;
    /// <summary>
    /// A single reusable sector with no template; MakeDecision sets its Angle to aim at an empty
    /// slot, so only its angle and Center may be read.
    /// </summary>
    private SectorData _emptySector;
    
    private SectorData _targetSector;

    /// <summary>
    /// Degrees per second; Setup randomises the start value and MakeDecision keeps it between the
    /// config's minimum and maximum.
    /// </summary>
    private float _angleSpeed = 100;
    private float _rndSpread = 1f;
    private int _maxError = 50;
    private float _targetError;

    public Bot(Simulator simulator, BallData ball, BotConfig config = null)
    {
        if (config == null)
            config = new BotConfig();
        
        Setup(simulator, ball, config);
    }

    private void Setup(Simulator simulator, BallData ball, BotConfig config)
    {
        _emptySector = new SectorData();

        _rnd = new System.Random(ball.Id);
        _botConfig = config;
        // Random.Next excludes its upper bound, so the starting speed lands between 80 and 249.
        _angleSpeed += _rnd.Next(-20, 150);

        _simulator = simulator;
        _data = simulator.GetData();
        _ball = ball;

        simulator.AddListener(this);
    }

    public void Update(float dt)
    {
        // Only the master instance steers bots; other instances leave the ball untouched.
        if (!_data.Master)
            return;

        _ball.Online = false;

        if (_targetSector == null || _ball.Finished)
            return;

        var currentAngle = _ball.Angle + _targetError;
        var targetAngle = Math.Abs(_targetSector.Center + _targetError) % 360;

        var delta = Math.Abs(targetAngle - currentAngle) % 360;
        if (delta > 1)
        {
            // Shortest arc between the angles, 0 to 180: for target 10 and current 350, |−340| %
            // 360 = 340, 340 − 180 = 160, 180 − 160 = 20.
            var deltaAngle = 180 - Mathf.Abs(Mathf.Abs(targetAngle - currentAngle) % 360 - 180);

            // Adding 360 keeps the C# remainder non-negative; a result under 180 means a positive
            // step, e.g. (10 − 350 + 360) % 360 = 20 gives +1.
            var signTest = (targetAngle - currentAngle + 360f) % 360f;
            var sign = signTest < 180 ? 1 : -1;

            var step = sign * _angleSpeed * dt;
            currentAngle = (currentAngle + step) % 360;

            var newDeltaAngle = 180 - Mathf.Abs(Mathf.Abs(targetAngle - currentAngle) % 360 - 180);

            // If the step left the ball farther from the target than before, the step becomes the
            // raw remaining difference instead: with current 5, target 10 and a 20-degree step,
            // the new arc 15 exceeds 5, so the step becomes 5.
            if (deltaAngle < newDeltaAngle)
            {
                step = targetAngle - (_ball.Angle + _targetError);
            }
            _simulator.RotateBall(_ball.Id, step);
        }
    }

    public void Notify(SimulatorEvent type, EventData data)
    {
        // Each event that concerns this ball triggers a fresh decision; an unlisted event type
        // throws ArgumentOutOfRangeException.
        switch (type)
        {
            case SimulatorEvent.StartGame:
            {
                MakeDecision();
                break;
            }
            case SimulatorEvent.FinishGame:
            {
                break;
            }
            case SimulatorEvent.FloorCompleted:
            {
                var index = data.Get<int>(0);
                if (_ball.Id == index)
                    MakeDecision();
                break;
            }
            case SimulatorEvent.OnSectorCollision:
            {
                var index = data.Get<int>(0);
                if (_ball.Id == index)
                    MakeDecision();
                break;
            }
            case SimulatorEvent.SectorsDestroyed:
            {
                var floorIndex = _simulator.PosToFloorIndex(_ball.Y);
                var destroyedFloorIndex = data.Get<int>(EventKey.Floor);
                if (floorIndex == destroyedFloorIndex)
                    MakeDecision();
                break;
            }
            case SimulatorEvent.EffectStart:
            {
                if (_ball.Id == data.Get<int>(0) )
                {
                    var effectType = data.Get<EffectType>(1);
                    // Rocket and Portal trigger a new decision, the other listed effects keep the
                    // current target, and an unlisted effect throws.
                    switch (effectType)
                    {
                        case EffectType.Gravity:
                        case EffectType.Glue:
                        case EffectType.Ghost:
                        case EffectType.Torpedo:
                            break;
                        case EffectType.Rocket:
                        case EffectType.Portal:
                            MakeDecision();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                break;
            }
            case SimulatorEvent.EffectEnd:
            {
                if (_ball.Id == data.Get<int>(0) && data.Get<EffectType>(1) == EffectType.Glue)
                    MakeDecision();
                break;
            }
            case SimulatorEvent.UltimateReady:
            {
                var id = data.Get<int>(0);
                if (_ball.Id == id)
                    MakeDecision();
                break;
            }
            case SimulatorEvent.BallFinished:
            {
                break;
            }
            default:
                throw new ArgumentOutOfRangeException("type", type, null);
        }
    }

    private void MakeDecision()
    {
        var bestBall = _simulator.GetLeaderBall();
        // Next excludes its upper bound, so the offset is -50..49; its parity also decides whether
        // the first search pass runs.
        var offset = _rnd.Next(-_maxError, _maxError);

        var y = _ball.Y;
        var currentAngle = _ball.Angle;

        var velocity = _ball.Velocity;

        // A leader with a lower Y than this ball raises the speed by Increment, otherwise it drops
        // by Decrement, clamped to the config; with defaults, 100 becomes 115.
        if (bestBall.Y < y)
            _angleSpeed = Mathf.Min(_angleSpeed + _botConfig.Increment, _botConfig.MaxAngleSpeed);
        else
            _angleSpeed = Mathf.Max(_angleSpeed - _botConfig.Decrement, _botConfig.MinAngleSpeed);

        int floorIndex = _simulator.PosToFloorIndex(y);

        var distance = floorIndex * _data.FloorHeight - y;
        // Fall time to the floor boundary times the angle speed gives the degrees the ball can
        // turn before reaching it; a negative discriminant yields NaN, and every later comparison
        // with NaN is false.
        var floorTime = GetTime(_data.Gravity * _ball.GravityCoef, velocity, distance)  * _angleSpeed;

        var levelData = _data.LevelData[floorIndex];
        var sectors = levelData.Sectors;
        bool hasHoles = levelData.HasHoles;
        
        distance = float.MaxValue;
        SectorData targetSector = null;
        
        // First pass, only for even offsets: the nearest live sector, counting only portals on
        // floors with holes, and portals or destroyables otherwise.
        if (offset % 2 == 0)
        {
            for (var i = 0; i < sectors.Length; i++)
            {
                var sector = sectors[i];
                if (sector.State == SectorState.Destroyed)
                    continue;

                if (hasHoles && sector.Type != FloorSectorType.Portal)
                    continue;

                if (!hasHoles && sector.Type != FloorSectorType.Portal && sector.Type != FloorSectorType.Destroyable)
                    continue;

                var moveAngle = 180 - Mathf.Abs(Mathf.Abs(sector.Center - currentAngle) % 360 - 180);
                
                if (moveAngle < distance)
                {
                    distance = moveAngle;
                    targetSector = sector;
                }
            }
        }

        // Fallback: the nearest destroyed sector, then, on floors with holes, any of the 16 slot
        // starts no live sector covers, if closer.
        if (targetSector == null)
        {
            distance = float.MaxValue;
            for (var i = 0; i < sectors.Length; i++)
            {
                var sector = sectors[i];
                if (sector.State != SectorState.Destroyed)
                    continue;

                var moveAngle = 180 - Mathf.Abs(Mathf.Abs(sector.Center - currentAngle) % 360 - 180);

                if (moveAngle < distance)
                {
                    distance = moveAngle;
                    targetSector = sector;
                }
            }

            if (hasHoles)
            {
                var holesCount = 16;
                for (var i = 0; i < holesCount; i++)
                {
                    var angle = (i * 22.5f) % 360;
                    if (levelData.GetCollision(angle) >= 0)
                        continue;

                    var moveAngle = 180 - Mathf.Abs(Mathf.Abs(angle - currentAngle) % 360 - 180);
                    
                    if (moveAngle < distance)
                    {
                        distance = moveAngle;
                        // The shared _emptySector is overwritten here, so a previous target
                        // pointing at it moves too.
                        _emptySector.Angle = angle;
                        targetSector = _emptySector;
                    }
                }
            }
        }

        // When the target lies beyond what the ball can turn in time, the first reachable sector
        // that is neither Glue nor Destroyable and within ultimateTime degrees of the target
        // replaces it.
        if (targetSector != null && floorTime < distance)
        {
            var ultimateTime = GetTime(_data.Gravity * _ball.GravityCoef, 5f, 0) * _angleSpeed;

            for (var i = 0; i < sectors.Length; i++)
            {
                var checkSector = sectors[i];

                if (checkSector.Type == FloorSectorType.Glue || checkSector.Type == FloorSectorType.Destroyable)
                    continue;

                var moveAngle = 180 - Mathf.Abs(Mathf.Abs(checkSector.Center - currentAngle) % 360 - 180);
                if (moveAngle < floorTime)
                {
                    var tempMoveAngle = 180 - Mathf.Abs(Mathf.Abs(checkSector.Center - targetSector.Center) % 360 - 180);
                    if (tempMoveAngle < ultimateTime)
                    {
                        distance = moveAngle;
                        targetSector = checkSector;
                        break;
                    }
                }
            }
        }

        // Last resort: a coin flip picks a forward or backward scan for the first sector reachable
        // before the floor; if none is, the target stays null.
        if (targetSector == null)
        {
            var random = _rnd.Next();
            if (random % 2 == 0)
            {
                for (int i = 0; i < sectors.Length; i++)
                {
                    var checkSector = sectors[i];
                    var moveAngle = 180 - Mathf.Abs(Mathf.Abs(checkSector.Center - currentAngle) % 360 - 180);
                    if (moveAngle < floorTime)
                    {
                        distance = moveAngle;
                        targetSector = checkSector;
                        break;
                    }
                }
            }
            else
            {
                for (int i = sectors.Length - 1; i >= 0; i--)
                {
                    var checkSector = sectors[i];
                    var moveAngle = 180 - Mathf.Abs(Mathf.Abs(checkSector.Center - currentAngle) % 360 - 180);
                    if (moveAngle < floorTime)
                    {
                        distance = moveAngle;
                        targetSector = checkSector;
                        break;
                    }
                }
            }
        }
       
        _targetSector = targetSector;
        _targetError = offset * _rndSpread;
    }

    /// <summary>
    /// Solves 0.5·acceleration·t² + velocity0·t + distance = 0 by the quadratic formula and returns
    /// the larger root; zero acceleration divides by zero.
    /// </summary>
    private float GetTime(float acceleration, float velocity0, float distance)
    {
        acceleration = acceleration * 0.5f;

        var D = velocity0 * velocity0 - 4 * acceleration * distance;
        var t1 = (-velocity0 + Mathf.Sqrt(D)) / (2 * acceleration);
        var t2 = (-velocity0 - Mathf.Sqrt(D)) / (2 * acceleration);
        return t1 > t2 ? t1 : t2;
    }

}
