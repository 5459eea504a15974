/// <summary>
/// Kinds of game events; SectorsDestroyed carries the EventKey parameters.
/// </summary>
public enum SimulatorEvent
{
    StartGame,
    FinishGame,
    FloorCompleted,
    OnSectorCollision,
    SectorsDestroyed,
    EffectStart,
    EffectEnd,
    UltimateReady,
    BallFinished
}
