/// <summary>
/// Modes a game can be played in, from training to competition.
/// </summary>
public enum GameMode
{
    Training,
    QuickPlay,
    Competition
}
