/*
 * Runs a fixed-step simulation of balls falling through floors made of sectors, with some sectors
 * rotating, while a destroyer sweeps down and removes floors. Update splits frame time into
 * SimulatorData.MovementStep steps; each step advances the destroyer, the moving sectors, and
 * every ball that is not Online or Finished. Most state changes are raised as events through
 * FireEvent. Because the simulator listens to itself, Notify turns each event into the matching
 * change: destroying sectors, adding or removing effects, or finishing a ball. Public entry points
 * such as OnSectorsDestroyed and Finish let callers inject the same events with a network flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class Simulator: NoticeProducer<SimulatorEvent>, INoticeListener<SimulatorEvent>
{
    private SimulatorData _data;
    private float _deltaDif;
    private bool _started;
    private float _time;

    private readonly List<SectorData> _movableSectors;
    private readonly List<Bot> _bots;

    public Simulator()
    {
        _movableSectors = new List<SectorData>();
        _bots = new List<Bot>();
        // Registering itself is what lets events raised here reach Notify, where they take effect.
        AddListener(this); //self listener
    }

    /// <summary>
    /// Resets the clock and rebuilds the moving-sector and bot lists from the given data.
    /// </summary>
    public void Setup(SimulatorData data)
    {
        _data = data;
        _time = 0f;
        SetupMovableSectors(data);
        SetupBots(data);
    }

    /// <summary>
    /// Collects every sector with a nonzero TotalRotation across all floors; only these are
    /// animated by ProcessFloors.
    /// </summary>
    private void SetupMovableSectors(SimulatorData data)
    {
        _movableSectors.Clear();

        for (int i = 0; i < data.LevelData.Length; i++)
        {
            SectorData[] dataSectors = data.LevelData[i].Sectors;
            for (int j = 0; j < dataSectors.Length; j++)
            {
                if (dataSectors[j].TotalRotation != 0)
                {
                    _movableSectors.Add(dataSectors[j]);
                }
            }
        }
    }

    private void SetupBots(SimulatorData data)
    {
        _bots.Clear();

        for (int i = 0; i < data.Balls.Length; i++)
        {
            if (data.Balls[i].Bot) _bots.Add(new Bot(this, data.Balls[i]));
        }
    }

    /// <summary>
    /// Only raises StartGame; Update stays idle until Notify handles that event and sets _started.
    /// </summary>
    public void Start()
    {
        FireEvent(SimulatorEvent.StartGame);
    }

    /// <summary>
    /// Debug dump with one log line per floor. Each sector is written as its angle followed by
    /// &gt;type&lt;, and the line ends with the last sector's angle plus 22.5.
    /// </summary>
    private void PrintLevelScan(FloorData[] floors)
    {
        for (int i = 0; i < floors.Length; i++)
        {
            string floorStr = "floor " + i + ": ";
            FloorData floor = floors[i];
            for (int j = 0; j < floor.Sectors.Length; j++)
            {
                SectorData sector = floor.Sectors[j];
                floorStr += sector.Angle + ">" + sector.SectorTemplate.Type + "<";
                if (j == floor.Sectors.Length - 1)
                {
                    floorStr += sector.Angle + 22.5f;
                }
            }
            Debug.Log(floorStr);
        }
    }

    public void Update(float dt)
    {
        if (!_started)
        {
            return;
        }
        
        // Bots receive the raw frame time before the fixed steps run.
        UpdateBots(dt);

        // Leftover time is carried between frames. A 0.025 s frame gives 2 steps and carries
        // 0.005; a following 0.017 s frame totals 0.022, runs 2 more steps and carries 0.002.
        dt += _deltaDif;
        int integerPart = (int)(dt / SimulatorData.MovementStep);
        for (int i = 0; i < integerPart; i++)
        {
            UpdateSimulator(SimulatorData.MovementStep);
        }
        _deltaDif = dt - integerPart * SimulatorData.MovementStep;
    }

    private void UpdateBots(float dt)
    {
        if (_bots.Count == 0) return;
        
        for (int i = 0; i < _bots.Count; i++)
        {
            _bots[i].Update(dt);
        }
    }

    private void UpdateSimulator(float dt)
    {
        _time += dt;
        ProcessDestroyer(dt);
        ProcessFloors(dt);
        ProcessBalls(dt);
    }

    /// <summary>
    /// FloorHeight is negative, so Y in [k * FloorHeight, (k - 1) * FloorHeight) maps to k. With
    /// height -2, Y 0 gives 0, -0.1 and -2 give 1, and -2.1 gives 2.
    /// </summary>
    public int PosToFloorIndex(float yPos)
    {
        return Mathf.CeilToInt(yPos / _data.FloorHeight);
    }

    /// <summary>
    /// The destroyer starts above floor 0 and moves at DestroyerSpeed once DestroyerDelaySec has
    /// passed. It is held at the last floor's Y.
    /// </summary>
    private void ProcessDestroyer(float dt)
    {
        if (_time < _data.DestroyerDelaySec)
        {
            return;
        }

        var floorHeight = _data.FloorHeight;
        var lastFloorIndex = PosToFloorIndex(_data.DestroyerPos);
        _data.DestroyerPos += _data.DestroyerSpeed * dt;
        var horizonHeight = floorHeight * (_data.LevelData.Length - 1);
        if (_data.DestroyerPos < horizonHeight)
        {
            _data.DestroyerPos = horizonHeight;
        }

        // No floor is removed while the position is still above 0 or on a non-master instance,
        // though the position keeps advancing.
        if (_data.DestroyerPos > 0 || !_data.Master)
        {
            return;
        }

        // Destroys the floor whose plane was just crossed: going from -1.995 to -2.005 moves the
        // index from 1 to 2, so floor 1 goes. Because the destroyer is clamped at the last floor's
        // Y, it never crosses that plane, and the last floor is never removed here.
        var newFloorIndex = (int)Math.Ceiling(_data.DestroyerPos / floorHeight);
        if (lastFloorIndex == newFloorIndex)
        {
            return;
        }

        OnFloorDestroyed(lastFloorIndex);
    }

    /// <summary>
    /// Each live moving sector swings its Rotation between 0 and |TotalRotation| and reverses at
    /// either end. With TotalRotation 90 and speed 30 it reaches 90 after 3 s, is clamped there and
    /// heads back. Destroyed sectors stop moving.
    /// </summary>
    private void ProcessFloors(float dt)
    {
        for (int j = 0, size = _movableSectors.Count; j < size; j++)
        {
            var movableSector = _movableSectors[j];
            if (movableSector.State == SectorState.Destroyed)
            {
                continue;
            }

            movableSector.Rotation += movableSector.RotationSpeed * dt;
            if (movableSector.RotationSpeed > 0f)
            {
                if (movableSector.Rotation >= Mathf.Abs(movableSector.TotalRotation))
                {
                    movableSector.RotationSpeed *= -1f;
                    movableSector.Rotation = Mathf.Abs(movableSector.TotalRotation);
                }
            }
            else if (movableSector.Rotation <= 0f)
            {
                movableSector.RotationSpeed *= -1f;
                movableSector.Rotation = 0f;
            }
        }
    }

    private void ProcessBalls(float dt)
    {
        var datas = _data.Balls;
        for (int j = 0, size = datas.Length; j < size; j++)
        {
            var ballData = datas[j];
            if (ballData.Online || ballData.Finished)
            {
                continue;
            }

            ProcessEffects(ballData, dt);

            // Position uses the velocity from before this step, and MoveNormal updates velocity
            // afterwards. Once velocity has passed MoveNormal's default -20 clamp, a step with
            // YCoef 1 moves at most 0.2, less than one floor height.
            var newYPos = ballData.Y + ballData.Velocity * dt * ballData.YCoef;
            var oldFloorIndex = PosToFloorIndex(ballData.Y);
            var newFloorIndex = PosToFloorIndex(newYPos);
            // A rise in floor index means the ball passed below the plane of oldFloorIndex, so
            // that floor is tested for a hit.
            if (oldFloorIndex < newFloorIndex)
            {
                ProcessCollision(ballData, dt, newYPos, oldFloorIndex);
            }
            else
            {
                MoveNormal(ballData, dt, newYPos);
            }
        }
    }

    /// <summary>
    /// Walks from the end, so removing an expired entry on EffectEnd does not shift entries still
    /// to be visited.
    /// </summary>
    private void ProcessEffects(BallData ballData, float dt)
    {
        int size = ballData.Effects.Count;
        if (size == 0)
        {
            return;
        }
        for (int i = size - 1; i >= 0; i--)
        {
            var effect = ballData.Effects[i];
            effect.Time -= dt;
            if (effect.Time > 0f)
            {
                continue;
            }

            OnEffectEnd(ballData.Id, effect.Type);
        }
    }

    /// <summary>
    /// A gap (index -1), or Ghost on any floor but the last, lets the ball fall on and completes
    /// the floor. A hit that ProcessSectors accepts also passes through when the ball has Torpedo
    /// or the sector is Bonus, raising both a collision and floor completion. Every other hit
    /// bounces the ball on the floor and raises only the collision.
    /// </summary>
    private void ProcessCollision(BallData ballData, float dt, float newYPos, int floorIndex)
    {
        var sectorIndex = GetCollision(ballData.Angle, floorIndex);
        if (sectorIndex >= 0)
        {
            var isLastFloor = _data.LevelData.Length - 1 <= floorIndex;
            var isGhost = !isLastFloor && ballData.EffectApplied(EffectType.Ghost);
            if (!isGhost)
            {
                var valid = ProcessSectors(ballData, floorIndex, sectorIndex);
                if (valid)
                {
                    var isTorpedo = ballData.EffectApplied(EffectType.Torpedo);
                    var isBonus = _data.LevelData[floorIndex].Sectors[sectorIndex].Type == FloorSectorType.Bonus;
                    if (isTorpedo || isBonus)
                    {
                        MoveNormal(ballData, dt, newYPos);
                        FireEvent(SimulatorEvent.OnSectorCollision, ballData.Id, ballData.Angle,
                            _data.LevelData[floorIndex].Sectors[sectorIndex].Type, floorIndex, sectorIndex);
                        FireEvent(SimulatorEvent.FloorCompleted, ballData.Id, floorIndex);
                        return;
                    }
                }

                MoveCollided(ballData, floorIndex);
                FireEvent(SimulatorEvent.OnSectorCollision, ballData.Id, ballData.Angle,
                    _data.LevelData[floorIndex].Sectors[sectorIndex].Type, floorIndex, sectorIndex);
                return;
            }
        }

        MoveNormal(ballData, dt, newYPos);
        FireEvent(SimulatorEvent.FloorCompleted, ballData.Id, floorIndex);
    }

    /// <returns>A value indicating if can persist with move and fire floor completed event</returns>
    private bool ProcessSectors(BallData ballData, int floorIndex, int sectorIndex)
    {
        
        switch (_data.LevelData[floorIndex].Sectors[sectorIndex].Type)
        {
            case FloorSectorType.Neutrall:
            case FloorSectorType.Glue:
                if (ballData.InRocketMode)
                {
                    DestroySurroundingSectors(floorIndex, sectorIndex);
                    return true; //rocket mode handle floor destroy
                }

                break;
            case FloorSectorType.Destroyable:
                if (!ballData.EffectApplied(EffectType.Gravity))
                {
                    OnFloorDestroyed(floorIndex);
                    return true; //skip floor complete
                }

                break;
            case FloorSectorType.Stone:
                // Raised only for a floor deeper than the one where the ultimate was last granted,
                // so the same floor can't re-arm it.
                if (!ballData.UltimateReady && floorIndex > ballData.LastUltimateFloor)
                {
                    FireEvent(SimulatorEvent.UltimateReady, ballData.Id, floorIndex);
                }

                break;
            case FloorSectorType.Portal:
                if (ballData.EffectApplied(EffectType.Torpedo))
                {
                    DestroySurroundingSectors(floorIndex, sectorIndex);
                    return true; //skip floor complete
                }

                break;
            case FloorSectorType.Finish:break;
            case FloorSectorType.None:break;
            case FloorSectorType.Bonus:
                // A Bonus sector removes just itself.
                OnSectorsDestroyed(false, floorIndex, sectorIndex, 1);
                return true;
            default: throw new ArgumentOutOfRangeException();
        }
        
        return false;
    }

    /// <summary>
    /// Destroys the hit sector plus each neighbor that touches it by angle and is Destroyable,
    /// wrapping around the floor, as one run of 1 to 3 sectors. With 8 sectors and a hit on 0, a
    /// qualifying sector 7 moves the start to 7, so 7, 0 and 1 go if sector 1 also qualifies. The
    /// hit sector is included whatever its own flag says.
    /// </summary>
    private void DestroySurroundingSectors(int floorIndex, int sectorIndex)
    {
        var sectors = _data.LevelData[floorIndex].Sectors;
        var sectorsAmount = 3;
        var startIndex = sectorIndex > 0 ? sectorIndex - 1 : sectors.Length - 1;

        var sector = sectors[startIndex];
        if (sector.AngleEnd != sectors[sectorIndex].Angle || !sector.Destroyable)
        {
            startIndex = sectorIndex;
            sectorsAmount--;
        }

        int rightIndex = sectorIndex < sectors.Length - 1
            ? sectorIndex + 1
            : 0;
        sector = sectors[rightIndex];
        if (sector.Angle != sectors[sectorIndex].AngleEnd || !sector.Destroyable)
        {
            sectorsAmount--;
        }

        OnSectorsDestroyed(false, floorIndex, startIndex, sectorsAmount);
    }

    private void OnFloorDestroyed(int floorIndex)
    {
        OnSectorsDestroyed(false, floorIndex, 0, _data.LevelData[floorIndex].Sectors.Length);
    }

    /// <summary>
    /// Public so a destruction received from elsewhere can be replayed with networkEvent true;
    /// local code passes false. Sectors are marked only when Notify handles SectorsDestroyed.
    /// </summary>
    public void OnSectorsDestroyed(bool networkEvent, int floorIndex, int firstSector, int sectorsAmount)
    {
        FireEvent(SimulatorEvent.SectorsDestroyed, networkEvent, floorIndex, firstSector, sectorsAmount);
    }

    private void DestroySectors(int floorIndex, int sectorIndex, int sectorsAmount)
    {
        var floorData = _data.LevelData[floorIndex].Sectors;
        var floorLenght = floorData.Length;
        for (int i = 0; i < sectorsAmount; i++)
        {
            // The modulo wraps runs that pass the last sector back to 0.
            floorData[(i + sectorIndex) % floorLenght].State = SectorState.Destroyed;
        }
        OnRemoveSectorEffects(floorIndex, sectorIndex, sectorsAmount);
    }

    /// <summary>
    /// Ends effects tied to destroyed sectors, but only for local balls whose Y equals this floor's
    /// plane exactly, as MoveCollided leaves them. Effects with SectorIndex -1 belong to no sector
    /// and are kept.
    /// </summary>
    private void OnRemoveSectorEffects(int floorIndex, int sectorIndex, int destroyedSectors)
    {
        var balls = _data.Balls;
        var floorHeight = _data.FloorHeight * floorIndex;
        var floorSize = _data.LevelData[floorIndex].Sectors.Length;

        var sectorEndIndex = sectorIndex + destroyedSectors;
        for (int i = 0; i < balls.Length; i++)
        {
            var ball = balls[i];
            if (ball.Online || ball.Y != floorHeight)
            {
                continue;
            }

            var effects = ball.Effects;
            for (int j = effects.Count - 1; j >= 0; j--)
            {
                var effect = effects[j];
                if (effect.SectorIndex == -1)
                {
                    continue;
                }

                // Shifts the effect's sector into [sectorIndex, sectorIndex + floorSize) so a
                // wrapped run compares linearly. With 8 sectors and a run of 3 from 7, sector 0
                // maps to 8 and is removed, while sector 2 maps to 10 and is kept.
                var sectorPos = (effect.SectorIndex - sectorIndex + floorSize) % floorSize + sectorIndex;
                var shouldRemove = sectorPos >= sectorIndex 
                                   && sectorPos < sectorEndIndex;
                if (shouldRemove)
                {
                    OnEffectEnd(ball.Id, effect.Type);
                }
            }
        }
    }

    /// <summary>
    /// Velocity is negative when falling, so each clamp caps falling speed, first at MaxSpeedPerSec
    /// and then at the ball's MaxSpeed, and the tighter cap wins. With default settings and
    /// GravityCoef 1, -19.95 plus -12 * 0.01 gives -20.07, which becomes -20.
    /// </summary>
    private void MoveNormal(BallData ballData, float dt, float newYPos)
    {
        ballData.Y = newYPos;
        ballData.Velocity += _data.Gravity * dt * ballData.GravityCoef;
        if (ballData.Velocity < _data.MaxSpeedPerSec)
        {
            ballData.Velocity = _data.MaxSpeedPerSec;
        }

        if (ballData.Velocity < ballData.MaxSpeed)
        {
            ballData.Velocity = ballData.MaxSpeed;
        }
    }

    /// <summary>
    /// Bounce: Y snaps to the floor plane and velocity is set to 5 upward.
    /// </summary>
    private void MoveCollided(BallData ballData, int floorIndex)
    {
        ballData.Velocity = 5f;
        ballData.Y = floorIndex * _data.FloorHeight;
    }

    /// <param name="angle">Current player angle we need to know where collision occured</param>
    /// <returns>Sector index or -1</returns>
    private int GetCollision(float angle, int floorIndex)
    {
        return _data.LevelData[floorIndex].GetCollision(angle);
    }

    /// <summary>
    /// AngleCoef scales the input, and one turn of wrap keeps the angle in [0, 360): 350 + 20 gives
    /// 10, while 10 - 30 gives -20 and then 340.
    /// </summary>
    public void RotateBall(int ballId, float angle)
    {
        var ballData = _data.BallIdToData[ballId];
        float newAngle = ballData.Angle + angle * ballData.AngleCoef;
        if (newAngle < 0)
        {
            newAngle += 360f;
        }
        ballData.Angle = newAngle % 360f;
    }

    /// <summary>
    /// Raises EffectStart only when the ball lacks the effect, so an active effect is neither
    /// stacked nor restarted. A sectorIndex of -1 marks an effect tied to no sector.
    /// </summary>
    private void OnEffectStart(int ballId, EffectType type, int sectorIndex = -1)
    {
        //do wee need to do effect
        bool applied = _data.BallIdToData[ballId].EffectApplied(type);
        if (applied)
        {
            return;
        }

        FireEvent(SimulatorEvent.EffectStart, ballId, type, sectorIndex);
    }

    private void OnEffectEnd(int ballId, EffectType type)
    {
        FireEvent(SimulatorEvent.EffectEnd, ballId, type);
    }

    /// <summary>
    /// Removes only the first entry of the given type.
    /// </summary>
    private void RemoveEffect(int ballId, EffectType effectType)
    {
        var effects = _data.BallIdToData[ballId].Effects;
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i].Type == effectType)
            {
                effects.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Builds each effect's EffectData with its duration taken from EffectConfigs, which needs an
    /// entry for every type used here. Rocket adds no entry to Effects.
    /// </summary>
    private void StartEffect(int ballId, EffectType type, int sectorIndex)
    {
        var ballData = _data.BallIdToData[ballId];
        switch (type)
        {
            case EffectType.Rocket: break;//no params needed
            case EffectType.Portal:
                // FloorHeight is negative, so this drops the ball 2.5 floors, clamped at the last
                // floor's plane: with 5 floors, Y -4 becomes -9 and then -8.
                ballData.Y += 2.5f * _data.FloorHeight;
                var bottomY = (_data.LevelData.Length - 1) * _data.FloorHeight;
                if (ballData.Y < bottomY)
                {
                    ballData.Y = bottomY;
                }
                
                ballData.Effects.Add(new EffectData
                {
                    SectorIndex = sectorIndex,
                    Type = EffectType.Portal,
                    Time = _data.EffectConfigs[type].Duration,
                    AngleMod = 0,
                    YMod = 0
                });
                break;
            case EffectType.Gravity:
                ballData.Effects.Add(new EffectData
                {
                    SectorIndex = sectorIndex,
                    Type = EffectType.Gravity,
                    Time = _data.EffectConfigs[type].Duration,
                    GravityMod = 2f
                });
                break;
            case EffectType.Glue:
                ballData.Effects.Add(new EffectData
                {
                    SectorIndex = sectorIndex,
                    Type = EffectType.Glue,
                    Time = _data.EffectConfigs[type].Duration,
                    AngleMod = 0,
                    GravityMod = 0,
                    YMod = 0
                });
                break;
            case EffectType.Ghost:
                ballData.Effects.Add(new EffectData
                {
                    SectorIndex = sectorIndex,
                    Type = EffectType.Ghost,
                    Time = _data.EffectConfigs[type].Duration,
                    MaxVelocity = -5f
                });
                break;
            case EffectType.Torpedo:
                ballData.Effects.Add(new EffectData
                {
                    SectorIndex = sectorIndex,
                    Type = EffectType.Torpedo,
                    Time = _data.EffectConfigs[type].Duration
                });
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Readiness is consumed before the effect starts, so it is spent even when that effect is
    /// already active and OnEffectStart does nothing.
    /// </summary>
    public void ActivateUltimate(int ballId)
    {
        var ballData = _data.BallIdToData[ballId];
        if (ballData.UltimateReady)
        {
            ballData.UltimateReady = false;
            var effect = GetUltimateEffect(ballData.Ultimate);
            OnEffectStart(ballId, effect);
        }
    }

    private EffectType GetUltimateEffect(UltimateType ultimateType)
    {
        switch (ultimateType)
        {
            case UltimateType.Gravity:
                return EffectType.Gravity;
            case UltimateType.Ghost: return EffectType.Ghost;
            case UltimateType.Torpedo: return EffectType.Torpedo;
            default: throw new ArgumentOutOfRangeException(nameof(ultimateType), ultimateType, null);
        }
    }

    /// <summary>
    /// Reacts to a sector hit once its collision event arrives. Glue starts unless Rocket or
    /// Gravity blocks it, Portal starts unless Torpedo does, and Finish finishes the ball at the
    /// current simulation time. Every type but Bonus ends the clean-floor streak.
    /// </summary>
    private void OnSectorEffect(int ballId, FloorSectorType type, int sectorIndex)
    {
        var ballData = _data.BallIdToData[ballId];
        switch (type)
        {
            case FloorSectorType.Glue:
                if (!ballData.InRocketMode && !ballData.EffectApplied(EffectType.Gravity))
                {
                    OnEffectStart(ballId, EffectType.Glue, sectorIndex);
                }
                break;
            case FloorSectorType.Portal:
                if (!ballData.EffectApplied(EffectType.Torpedo))
                {
                    OnEffectStart(ballId, EffectType.Portal, sectorIndex);
                }
                break;
            case FloorSectorType.Neutrall: break;
            case FloorSectorType.Destroyable: break;
            case FloorSectorType.Stone: break;
            case FloorSectorType.None: break;
            case FloorSectorType.Bonus: return;
            case FloorSectorType.Finish:
                Finish(false, ballId, _time);
                break;
            default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        EndRocketEffect(ballData);
    }

    public void Finish(bool networkEvent, int ballId, float gameTime)
    {
        FireEvent(SimulatorEvent.BallFinished, networkEvent, ballId, gameTime);
    }

    /// <summary>
    /// A streak that reached RocketActivation is the one that started Rocket, so Rocket is ended; a
    /// shorter streak is only reset to 0.
    /// </summary>
    private void EndRocketEffect(BallData ballData)
    {
        bool endRocket = ballData.CleanFloors >= SimulatorData.RocketActivation;
        ballData.CleanFloors = 0;
        if (endRocket)
        {
            OnEffectEnd(ballData.Id, EffectType.Rocket);
        }
    }

    /// <summary>
    /// Counts consecutive completed floors while the ball is neither in rocket mode nor Ghost, and
    /// the third in a row (2 becoming 3) starts Rocket. During rocket mode the count stays put
    /// until a sector hit resets it.
    /// </summary>
    private void StartRocketEffect(int ballId)
    {
        var ballData = _data.BallIdToData[ballId];
        if (!ballData.InRocketMode && !ballData.EffectApplied(EffectType.Ghost))
        {
            bool startRocket = ++ballData.CleanFloors >= SimulatorData.RocketActivation;
            if (startRocket)
            {
                OnEffectStart(ballId, EffectType.Rocket);
            }
        }
    }

    public SimulatorData GetData()
    {
        return _data;
    }

    /// <summary>
    /// Payload positions follow the argument order of the matching FireEvent call.
    /// OnSectorCollision reads the ball id at 0, sector type at 2 and sector index at 4;
    /// BallFinished reads the ball id at 1, after the network flag.
    /// </summary>
    public void Notify(SimulatorEvent type, EventData data)
    {
        switch (type)
        {
            case SimulatorEvent.StartGame:
                _started = true;
                break;
            case SimulatorEvent.FinishGame:
                _started = false;
                break;
            case SimulatorEvent.FloorCompleted:
                StartRocketEffect(data.Get<int>(0));
                break;
            case SimulatorEvent.OnSectorCollision:
                OnSectorEffect(data.Get<int>(0),
                    data.Get<FloorSectorType>(2),
                    data.Get<int>(4));
                break;
            case SimulatorEvent.SectorsDestroyed:
                DestroySectors(data.Get<int>(EventKey.Floor),
                    data.Get<int>(EventKey.DestroyedSectorStart),
                    data.Get<int>(EventKey.DestroyedSectorCount));
                break;
            case SimulatorEvent.EffectStart:
                StartEffect(data.Get<int>(0),
                    data.Get<EffectType>(1),
                    data.Get<int>(2));
                break;
            case SimulatorEvent.EffectEnd:
                RemoveEffect(data.Get<int>(0),
                    data.Get<EffectType>(1));
                break;
            case SimulatorEvent.UltimateReady:
                SetUltimateReady(data.Get<int>(0),
                    data.Get<int>(1));
                break;
            case SimulatorEvent.BallFinished:
                FinishGame(data.Get<int>(1));
                break;
            default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Storing the floor lets ProcessSectors re-arm the ultimate only on a deeper floor.
    /// </summary>
    private void SetUltimateReady(int ballId, int floorIdx)
    {
        var ballData = _data.BallIdToData[ballId];
        ballData.UltimateReady = true;
        ballData.LastUltimateFloor = floorIdx;
    }

    /// <summary>
    /// Marks the ball finished, ends its effects from the last one back, then checks whether the
    /// match is over.
    /// </summary>
    private void FinishGame(int ballId)
    {
        var ballData = _data.BallIdToData[ballId];
        ballData.Finished = true;

        int size = ballData.Effects.Count;
        for (int i = size - 1; i >= 0; i--)
        {
            OnEffectEnd(ballId, ballData.Effects[i].Type);
        }
        CheckGameFinish();
    }

    /// <summary>
    /// The match ends once each ball is Finished or Disconnected, and at once if there are no
    /// balls. This does nothing before StartGame or after FinishGame.
    /// </summary>
    public void CheckGameFinish()
    {
        if (!_started)
        {
            return;
        }

        bool hasWinner = true;

        for (int i = 0; i < _data.Balls.Length; i++)
        {
            var ballData = _data.Balls[i];
            if (!ballData.Finished && !ballData.Disconnected)
            {
                hasWinner = false;
                break;
            }
        }

        if (hasWinner)
        {
            FireEvent(SimulatorEvent.FinishGame);
        }
    }

    /// <returns>Leader ball data</returns>
    public BallData GetLeaderBall()
    {
        // The leader is the non-bot ball with the lowest Y, meaning furthest down. Ties keep the
        // earlier ball, and null comes back when every ball is a bot.
        var ballsData = _data.Balls;
        BallData leaderBall = null;

        for (int i = 0; i < ballsData.Length; i++)
        {
            var ballData = ballsData[i];
            if (ballData.Bot)
            {
                continue;
            }

            if (leaderBall == null || ballData.Y < leaderBall.Y)
            {
                leaderBall = ballData;
            }
        }

        return leaderBall;
    }
}
