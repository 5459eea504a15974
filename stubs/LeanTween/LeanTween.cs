// Stand-in for the LeanTween tweening library: tweens run with the engine's frames (value, move,
// moveLocal, moveY, rotate, scale, alpha, delayedCall, sequence), with ease, update, complete and
// ping-pong loops; tweens are cancelled by id or by object.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
    easeInQuart, easeOutQuart, easeInOutQuart, easeInCirc, easeOutCirc, easeInOutCirc, easeInExpo,
    easeOutExpo, easeInOutExpo, easeOutElastic, easeInElastic, easeOutBounce, easeInOutSine, punch
}

public class LTDescr
{
    private static int _nextId;

    public readonly int id = ++_nextId;
    public int uniqueId => id;
    internal GameObject target;
    internal float time;
    internal float delay;
    internal float passed;
    internal bool started;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action start;
    internal Action<float> apply;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal int pingPongs;
    internal bool backwards;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setOnUpdate(Action<float> action) { onUpdate = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setLoopPingPong(int loops) { pingPongs = loops <= 0 ? int.MaxValue : loops; return this; }
}

public class LTSeq
{
    private float _end;

    public LTSeq append(Action callback)
    {
        LeanTween.delayedCall(_end, callback);
        return this;
    }

    public LTSeq append(LTDescr tween)
    {
        tween.delay += _end;
        _end = tween.delay + tween.time;
        return this;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> Tweens = new List<LTDescr>();

    internal static void Reset() => Tweens.Clear();

    private static LTDescr Add(GameObject target, float time, Action start, Action<float> apply)
    {
        var d = new LTDescr { target = target, time = time, start = start, apply = apply };
        Tweens.Add(d);
        return d;
    }

    public static LTDescr delayedCall(float delay, Action callback) => delayedCall(null, delay, callback);

    public static LTDescr delayedCall(GameObject target, float delay, Action callback)
    {
        var d = Add(target, 0, null, null);
        d.delay = delay;
        d.onComplete = callback;
        return d;
    }

    public static LTDescr value(float from, float to, float time) => value(null, from, to, time);

    public static LTDescr value(GameObject target, float from, float to, float time)
    {
        LTDescr d = null;
        d = Add(target, time, null, r => d.onUpdate?.Invoke(from + (to - from) * r));
        return d;
    }

    public static LTDescr move(GameObject target, Vector3 to, float time)
    {
        var from = Vector3.zero;
        return Add(target, time, () => from = target.transform.position,
            r => target.transform.position = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr moveLocal(GameObject target, Vector3 to, float time)
    {
        var from = Vector3.zero;
        return Add(target, time, () => from = target.transform.localPosition,
            r => target.transform.localPosition = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr moveY(GameObject target, float to, float time)
    {
        var from = 0f;
        return Add(target, time, () => from = target.transform.position.y, r =>
        {
            var p = target.transform.position;
            target.transform.position = new Vector3(p.x, from + (to - from) * r, p.z);
        });
    }

    public static LTDescr rotate(GameObject target, Vector3 to, float time)
    {
        var from = Quaternion.identity;
        var end = Quaternion.Euler(to);
        return Add(target, time, () => from = target.transform.rotation,
            r => target.transform.rotation = Quaternion.Slerp(from, end, r));
    }

    public static LTDescr scale(GameObject target, Vector3 to, float time)
    {
        var from = Vector3.zero;
        return Add(target, time, () => from = target.transform.localScale,
            r => target.transform.localScale = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr alpha(GameObject target, float to, float time)
    {
        var from = 0f;
        return Add(target, time, () => from = GetAlpha(target), r => SetAlpha(target, from + (to - from) * r));
    }

    private static float GetAlpha(GameObject go)
    {
        var sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null) return sprite.color.a;
        var graphic = go.GetComponent<UnityEngine.UI.Graphic>();
        return graphic != null ? graphic.color.a : 1;
    }

    private static void SetAlpha(GameObject go, float a)
    {
        var sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null) sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, a);
        var graphic = go.GetComponent<UnityEngine.UI.Graphic>();
        if (graphic != null) graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, a);
    }

    public static LTSeq sequence() => new LTSeq();

    public static void cancel(int id)
    {
        if (id >= 0) Tweens.RemoveAll(t => t.id == id);
    }

    public static void cancel(GameObject target) => Tweens.RemoveAll(t => t.target == (object)target);

    public static bool isTweening(GameObject target) => Tweens.Exists(t => t.target == (object)target);

    /// <summary>Advances every tween by one frame; called by the engine after Update.</summary>
    internal static void Update()
    {
        var dt = Time.deltaTime;
        foreach (var t in Tweens.ToArray())
        {
            if (!Tweens.Contains(t)) continue;
            if (t.target is not null && !t.target)
            {
                Tweens.Remove(t);
                continue;
            }
            var step = dt;
            if (t.delay > 0)
            {
                t.delay -= step;
                if (t.delay > 0) continue;
                step = -t.delay;
                t.delay = 0;
            }
            if (!t.started)
            {
                t.started = true;
                t.start?.Invoke();
            }
            t.passed += step;
            var ratio = t.time <= 0 ? 1 : Math.Min(t.passed / t.time, 1f);
            var eased = Ease(t.ease, t.backwards ? 1 - ratio : ratio);
            try { t.apply?.Invoke(eased); }
            catch (Exception e)
            {
                Engine.Report(e);
                Tweens.Remove(t);
                continue;
            }
            if (ratio < 1) continue;
            if (t.pingPongs > 0 && t.backwards)
            {
                t.pingPongs--;
            }
            if (t.pingPongs > 0)
            {
                t.backwards = !t.backwards;
                t.passed = 0;
                continue;
            }
            Tweens.Remove(t);
            try { t.onComplete?.Invoke(); }
            catch (Exception e) { Engine.Report(e); }
        }
    }

    /// <summary>
    /// Only the nine curves listed here are shaped; every other LeanTweenType, including
    /// easeInOutQuad, easeOutElastic, easeOutBounce and punch, runs linear in this stub, unlike
    /// LeanTween, which gives each its own curve.
    /// </summary>
    private static float Ease(LeanTweenType type, float x)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return x * x;
            case LeanTweenType.easeOutQuad: return 1 - (1 - x) * (1 - x);
            case LeanTweenType.easeInCubic: return x * x * x;
            case LeanTweenType.easeOutCubic: return 1 - (float)Math.Pow(1 - x, 3);
            case LeanTweenType.easeInOutCubic: return x < 0.5f ? 4 * x * x * x : 1 - (float)Math.Pow(-2 * x + 2, 3) / 2;
            case LeanTweenType.easeOutQuart: return 1 - (float)Math.Pow(1 - x, 4);
            case LeanTweenType.easeInCirc: return 1 - (float)Math.Sqrt(1 - x * x);
            case LeanTweenType.easeOutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
            case LeanTweenType.easeInExpo: return x == 0 ? 0 : (float)Math.Pow(2, 10 * x - 10);
            default: return x;
        }
    }
}
