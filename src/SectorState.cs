/// <summary>
/// Whether a sector still stands or has been destroyed.
/// </summary>
public enum SectorState
{
    Normal,
    Destroyed
}
