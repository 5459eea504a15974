/*
 * State of an active effect on a ball, with multipliers defaulting to 1; ToString prints all
 * fields but SectorIndex and MaxVelocity.
 */
using System;

public class EffectData
{
    public EffectType Type;
    public float Time;
    public int SectorIndex;

    public float GravityMod = 1;
    public float AngleMod = 1;
    public float YMod = 1;
    public float MaxVelocity = Single.MinValue;

    public override string ToString()
    {
        return string.Format("Type: {0}, Time: {1}, GravityMod: {2}, AngleMod: {3}, YMod: {4}", Type, Time, GravityMod, AngleMod, YMod);
    }

}
