// Stand-in for NCrontab.Advanced (not served): value ranges and names used by the parser.
using System;
using System.Collections.Generic;
using NCrontab.Advanced.Enumerations;

namespace NCrontab.Advanced;

public static class Constants
{
    /// <summary>
    /// Cron numbers of the days of the week: Sunday is 0 (7 is accepted for Sunday too).
    /// </summary>
    public static readonly Dictionary<DayOfWeek, int> CronDays = new()
    {
        { DayOfWeek.Sunday, 0 },
        { DayOfWeek.Monday, 1 },
        { DayOfWeek.Tuesday, 2 },
        { DayOfWeek.Wednesday, 3 },
        { DayOfWeek.Thursday, 4 },
        { DayOfWeek.Friday, 5 },
        { DayOfWeek.Saturday, 6 }
    };

    public static readonly Dictionary<string, int> Months = new(StringComparer.OrdinalIgnoreCase)
    {
        { "JAN", 1 }, { "FEB", 2 }, { "MAR", 3 }, { "APR", 4 }, { "MAY", 5 }, { "JUN", 6 },
        { "JUL", 7 }, { "AUG", 8 }, { "SEP", 9 }, { "OCT", 10 }, { "NOV", 11 }, { "DEC", 12 }
    };

    public static readonly Dictionary<string, int> Days = new(StringComparer.OrdinalIgnoreCase)
    {
        { "SUN", 0 }, { "MON", 1 }, { "TUE", 2 }, { "WED", 3 }, { "THU", 4 }, { "FRI", 5 }, { "SAT", 6 }
    };

    public static readonly Dictionary<CrontabFieldKind, (int Min, int Max)> MaximumDateTimeValues = new()
    {
        { CrontabFieldKind.Second, (0, 59) },
        { CrontabFieldKind.Minute, (0, 59) },
        { CrontabFieldKind.Hour, (0, 23) },
        { CrontabFieldKind.Day, (1, 31) },
        { CrontabFieldKind.Month, (1, 12) },
        { CrontabFieldKind.DayOfWeek, (0, 7) },
        { CrontabFieldKind.Year, (1, 9999) }
    };

    public static readonly Dictionary<CronStringFormat, CrontabFieldKind[]> Fields = new()
    {
        { CronStringFormat.Default, [CrontabFieldKind.Minute, CrontabFieldKind.Hour, CrontabFieldKind.Day, CrontabFieldKind.Month, CrontabFieldKind.DayOfWeek] },
        { CronStringFormat.WithYears, [CrontabFieldKind.Minute, CrontabFieldKind.Hour, CrontabFieldKind.Day, CrontabFieldKind.Month, CrontabFieldKind.DayOfWeek, CrontabFieldKind.Year] },
        { CronStringFormat.WithSeconds, [CrontabFieldKind.Second, CrontabFieldKind.Minute, CrontabFieldKind.Hour, CrontabFieldKind.Day, CrontabFieldKind.Month, CrontabFieldKind.DayOfWeek] },
        { CronStringFormat.WithSecondsAndYears, [CrontabFieldKind.Second, CrontabFieldKind.Minute, CrontabFieldKind.Hour, CrontabFieldKind.Day, CrontabFieldKind.Month, CrontabFieldKind.DayOfWeek, CrontabFieldKind.Year] }
    };
}
