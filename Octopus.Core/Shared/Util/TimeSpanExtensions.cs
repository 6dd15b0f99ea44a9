/*
 * Formats a TimeSpan as English prose from its nonzero days, hours and minutes, falling back to
 * seconds.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Shared.Util;

public static class TimeSpanExtensions
{
    /// <summary>A duration as people say it: "1 day, 2 hours and 5 minutes"; under a minute, in seconds.</summary>
    public static string FriendlyDuration(this TimeSpan duration)
    {
        var parts = new List<string>();
        void Add(int value, string unit)
        {
            if (value != 0) parts.Add($"{value} {unit}{(Math.Abs(value) == 1 ? "" : "s")}");
        }

        Add(duration.Days, "day");
        Add(duration.Hours, "hour");
        Add(duration.Minutes, "minute");
        // Seconds appear only when days, hours and minutes are all zero: 90 seconds gives "1
        // minute", and 45 gives "45 seconds".
        if (parts.Count == 0) Add(duration.Seconds, "second");
        if (parts.Count == 0) return "less than a second";
        return parts.Count == 1 ? parts[0] : string.Join(", ", parts.GetRange(0, parts.Count - 1)) + " and " + parts[^1];
    }
}
