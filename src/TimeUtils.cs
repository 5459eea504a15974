/*
 * Time helpers: a realtime clock read as double, conversion of a DateTime to Unix seconds, and
 * text formats for countdowns and race times.
 */
using System;
using UnityEngine;

public static class TimeUtils
{
    public static double RealtimeSinceStartup
    {
        get { return Time.realtimeSinceStartup; }
    }

    public static double ConvertToUnixSeconds(DateTime time)
    {
        return (time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>
    /// A countdown such as 1h 05m, 4m 09s or 35s.
    /// </summary>
    public static string FormatDuration(int seconds)
    {
        // A countdown past its end shows 0s.
        if (seconds < 0)
        {
            seconds = 0;
        }

        var span = TimeSpan.FromSeconds(seconds);
        if (span.TotalHours >= 1)
        {
            // TotalHours keeps hours past a day: 90061 s gives 25h 01m.
            return string.Format("{0}h {1:00}m", (int) span.TotalHours, span.Minutes);
        }

        if (span.TotalMinutes >= 1)
        {
            return string.Format("{0}m {1:00}s", span.Minutes, span.Seconds);
        }

        return span.Seconds + "s";
    }

    /// <summary>
    /// A race time such as 01:05.250.
    /// </summary>
    public static string FormatGameTime(float gameTime)
    {
        // Rounds to the nearest millisecond before splitting, so 65.2496 gives 01:05.250.
        var span = TimeSpan.FromSeconds(Math.Round(gameTime, 3));
        return string.Format("{0:00}:{1:00}.{2:000}", (int) span.TotalMinutes, span.Seconds, span.Milliseconds);
    }
}
