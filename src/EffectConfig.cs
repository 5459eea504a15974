/*
 * Serializable pairing of an effect type with its duration.
 */
using System;

[Serializable]
public class EffectConfig
{
    public EffectType Type;
    public float Duration;

    public EffectConfig(EffectType type, float duration)
    {
        Type = type;
        Duration = duration;
    }
}
