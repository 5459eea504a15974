/*
 * Mutable state and tuning for one simulation: floors, balls indexed by id, effect configs and
 * physics settings. Y grows upward and FloorHeight is negative, so floor k lies at Y = k *
 * FloorHeight, which is -4 for floor 2 with the default -2.
 */
using System.Collections.Generic;

public class SimulatorData
{
    public const int BotValue = 1000000;
    /// <summary>
    /// Fixed step, in seconds, by which Simulator.Update advances.
    /// </summary>
    public const float MovementStep = 0.01f;
    /// <summary>
    /// Number of consecutive completed floors that starts the Rocket effect.
    /// </summary>
    public const int RocketActivation = 3;
    public const float UltimateTimer = 20f;
    
    public readonly FloorData[] LevelData;
    public readonly BallData[] Balls;
    public readonly Dictionary<int, BallData> BallIdToData;
    public readonly Dictionary<EffectType, EffectConfig> EffectConfigs;
    public readonly float BottomYPos;

    public bool Master = true;
    public readonly float Gravity = -12f;
    public readonly float FloorHeight = -2f;
    public readonly float MaxSpeedPerSec = -20f;
    public float DestroyerPos = 7.5f;
    public readonly float DestroyerSpeed = -1f;//1 unit per sec
    public readonly float DestroyerDelaySec = 1f;//destroyer doesn't move for first second

    public SimulatorData(FloorData[] levelData,
        BallData[] balls,
        Dictionary<EffectType, EffectConfig> effectConfigs,
        bool master = true,
        float gravity = -12f,
        float floorHeight = -2f,
        float maxSpeedPerSec = -20f,
        float destroyerPos = 7.5f,
        float destroyerSpeed = -1f,
        float destroyerDelaySec = 1f)
    {
        LevelData = levelData;
        EffectConfigs = effectConfigs;
        Balls = balls;
        BallIdToData = new Dictionary<int, BallData>();
        for (int i = 0; i < Balls.Length; i++)
        {
            // Dictionary.Add throws on a duplicate ball Id.
            BallIdToData.Add(Balls[i].Id, Balls[i]);
        }

        Master = master;
        Gravity = gravity;
        FloorHeight = floorHeight;
        MaxSpeedPerSec = maxSpeedPerSec;
        DestroyerPos = destroyerPos;
        DestroyerSpeed = destroyerSpeed;
        DestroyerDelaySec = destroyerDelaySec;
        // One floor height past the last floor: 10 floors at -2 give -20.
        BottomYPos = levelData.Length * FloorHeight;
    }
}
