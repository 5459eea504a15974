/// <summary>
/// Kinds of effect a ball can be under during a race.
/// </summary>
public enum EffectType
{
    Rocket,
    Portal,
    Glue,
    Gravity,
    Ghost,
    Torpedo,
    Slow
}
