namespace Utils
{
    /// <summary>
    /// Indices of the SectorsDestroyed parameters: the network flag is 0.
    /// </summary>
    public enum EventKey
    {
        Floor = 1,
        DestroyedSectorStart = 2,
        DestroyedSectorCount = 3
    }
}
