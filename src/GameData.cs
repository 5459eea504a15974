/*
 * Holds the state of one match: players, map and floors, finish order and per-type counters.
 * AddBall and RemoveBall keep Balls and BallIdToBall in step. FinishTimes records finishes in call
 * order, and the result queries read that order as the ranking.
 */
using System.Collections.Generic;

public class GameData
{
    public GameMode GameMode;

    public Simulator Simulator;
    public SimulatorData SimulatorData;
    
    public GameRoomState RoomState;
    public readonly List<int> ReadyToStartPlayers = new List<int>();
    public PlayerController MyBall;
    public readonly List<PlayerController> Balls = new List<PlayerController>();
    public readonly Dictionary<int, PlayerController> BallIdToBall = new Dictionary<int, PlayerController>();
    public int MaxPlayers;

    public FloorData[] Map;
    public Floor[] Floors;
    public List<FloorSector> MovableSectors;
    public List<FloorSector> StartFloorMovableSectors;

    public List<GameTime> FinishTimes = new List<GameTime>();
    public int CollectedCoins;
    public int UltimateCount;
    public int DestroyableCount;
    public int GlueCount;
    public int NeutralCount;
    public int StoneCount;
    public int PortalCount;

    /// <summary>
    /// Dictionary.Add throws on a duplicate BallId, after the player is already in Balls.
    /// </summary>
    public void AddBall(PlayerController player)
    {
        Balls.Add(player);
        BallIdToBall.Add(player.BallId, player);
    }

    /// <summary>
    /// FinishTimes is left intact, so a removed player keeps its finishing position.
    /// </summary>
    public void RemoveBall(PlayerController player)
    {
        Balls.Remove(player);
        BallIdToBall.Remove(player.BallId);
        ReadyToStartPlayers.Remove(player.BallId);
    }

    public void AddTime(int ballId, float time)
    {
        FinishTimes.Add(new GameTime(ballId, time));
    }

    public float GetLastTime()
    {
        if (FinishTimes.Count == 0)
            return 0;
        else
        {
            return FinishTimes[FinishTimes.Count - 1].Time;
        }
    }

    /// <summary>
    /// One-based rank by finish order: the ball of the third AddTime call gets 3; -1 if it has not
    /// finished.
    /// </summary>
    public int GetResultPosition(int ballId)
    {
        for (var i = 0; i < FinishTimes.Count; i++)
        {
            if (FinishTimes[i].BallId == ballId)
                return i + 1;
        }

        return -1;
    }

    public PlayerController getFirstPlayer()
    {
        // The first to finish may have left the room since: RemoveBall keeps the finish times.
        if (FinishTimes.Count > 0 && BallIdToBall.TryGetValue(FinishTimes[0].BallId, out var firstPlayer))
            return firstPlayer;

        return null;
    }

    /// <summary>
    /// MyBall must be set; a null one throws.
    /// </summary>
    public int GetMyResultPosition()
    {
        return GetResultPosition(MyBall.BallId);
    }

}
