/*
 * Holds the mutable state of one ball in the race simulation: position along Y, angle, velocity,
 * floor counters, ultimate readiness and status flags. It also keeps a list of active effects. The
 * derived properties fold that list into single values: the gravity, Y and angle coefficients
 * multiply every effect's modifier, and MaxSpeed takes the largest cap. InRocketMode combines the
 * clean-floor count with a torpedo effect. Callers change the fields and the list directly, and
 * nothing here checks ranges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallData {
    public readonly int Id;
    public readonly UltimateType Ultimate;
    
    public float Y;
    public float Angle;
    public float Velocity;
    public int CleanFloors;
    public bool UltimateReady;
    public int LastUltimateFloor;

    public List<EffectData> Effects;

    public bool Online;
    public bool Bot;
    public bool Finished;
    public bool Disconnected;
    
    /// <summary>
    /// The list is always created here, so the loops below see an empty list and not null, unless a
    /// caller replaces the field.
    /// </summary>
    public BallData(int id, UltimateType ultimate) {
        Id = id;
        Ultimate = ultimate;
        Effects = new List<EffectData>();
    }
    
    /// <summary>
    /// True once CleanFloors reaches the shared SimulatorData.RocketActivation threshold, or while
    /// any Torpedo effect is in the list.
    /// </summary>
    public bool InRocketMode { get => CleanFloors >= SimulatorData.RocketActivation || EffectApplied(EffectType.Torpedo); }

    /// <summary>
    /// The product of every effect's GravityMod, starting from 1. With no effects it stays 1; mods
    /// 0.5 and 2 give 1. YCoef and AngleCoef below follow the same rule.
    /// </summary>
    public float GravityCoef {
        get {
            float gravityCoef = 1f;
            if (Effects.Count == 0) {
                return gravityCoef;
            }
            for (int i = 0; i < Effects.Count; i++) {
                gravityCoef *= Effects[i].GravityMod;
            }
            return gravityCoef;
        }
    }
    
    public float YCoef {
        get {
            float coef = 1f;
            if (Effects.Count == 0) {
                return coef;
            }
            for (int i = 0; i < Effects.Count; i++) {
                coef *= Effects[i].YMod;
            }
            return coef;
        }
    }
    public float AngleCoef {
        get {
            float coef = 1f;
            if (Effects.Count == 0) {
                return coef;
            }
            for (int i = 0; i < Effects.Count; i++) {
                coef *= Effects[i].AngleMod;
            }
            return coef;
        }
    }
    /// <summary>
    /// The largest MaxVelocity among the effects. With no effects the caller gets float.MinValue
    /// rather than a real cap.
    /// </summary>
    public float MaxSpeed {
        get {
            float maxSpeed = float.MinValue;
            if (Effects.Count == 0) {
                return maxSpeed;
            }
            for (int i = 0; i < Effects.Count; i++) {
                if (Effects[i].MaxVelocity > maxSpeed) {
                    maxSpeed = Effects[i].MaxVelocity;
                }
            }
            return maxSpeed;
        }
    }

    public bool EffectApplied(EffectType type) {
        if(Effects.Count == 0) {
            return false;
        }
        for (int i = 0; i < Effects.Count; i++) {
            if (Effects[i].Type == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first effect of that type, or null if there is none. Several effects of one type
    /// are not merged.
    /// </summary>
    public EffectData GetEffectByType(EffectType type) {
        for (int i = 0; i < Effects.Count; i++) {
            if (Effects[i].Type == type) {
                return Effects[i];
            }
        }
        return null;
    }

    public override string ToString() {
        return $"Id: {Id}, Y: {Y}, Online: {Online}, Bot: {Bot}, Finished: {Finished}, Disconnected: {Disconnected}";
    }
}
