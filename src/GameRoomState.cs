/// <summary>
/// Stages of a network game room, from none to started.
/// </summary>
public enum GameRoomState
{
    None,
    Created,
    Full,
    ReadyToStart,
    Started
}
