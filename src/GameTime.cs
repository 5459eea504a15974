/// <summary>
/// Immutable pair of a ball id and a time value.
/// </summary>
public class GameTime
{
    public readonly int BallId;
    public readonly float Time;
    
    public GameTime(int ballId, float time)
    {
        BallId = ballId;
        Time = time;
    }
}
