/*
 * Cycles the jump and win animation enums forward or back through their declared values, all by
 * way of one generic Step.
 */
using System;

/// <summary>
/// Next and Prev step through an animation enum and wrap around at both ends.
/// </summary>
public static class AnimationExtensions
{
    public static JumpAnimation Next(this JumpAnimation animation)
    {
        return Step(animation, 1);
    }

    public static JumpAnimation Prev(this JumpAnimation animation)
    {
        return Step(animation, -1);
    }

    public static WinAnimation Next(this WinAnimation animation)
    {
        return Step(animation, 1);
    }

    public static WinAnimation Prev(this WinAnimation animation)
    {
        return Step(animation, -1);
    }

    private static T Step<T>(T value, int direction) where T : struct, Enum
    {
        var values = (T[])Enum.GetValues(typeof(T));
        var index = Array.IndexOf(values, value);
        // Adding Length before the modulo keeps the index positive: Prev of the first of 7 values
        // gives (0 - 1 + 7) % 7 = 6, the last one.
        return values[(index + direction + values.Length) % values.Length];
    }
}
