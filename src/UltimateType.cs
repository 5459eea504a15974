/// <summary>
/// The three ultimates; each has its UltimateData and effect config.
/// </summary>
public enum UltimateType
{
    Gravity,
    Ghost,
    Torpedo
}
