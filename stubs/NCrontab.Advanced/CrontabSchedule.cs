// Stand-in for NCrontab.Advanced (not served): parses a cron expression into its filters, field by
// field. Items: "*", "?" (day fields only), a value, "a-b", steps ("*/n", "a/n", "a-b/n") and
// "d#n" (day of week only); months and days may be given by three-letter names. Anything else, a
// value out of range or a wrong field count throws FormatException.
using System;
using System.Collections.Generic;
using System.Linq;
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Filters;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced;

/// <summary>
/// This stub only parses: it has no GetNextOccurrence or GetNextOccurrences like
/// NCrontab.Advanced's CrontabSchedule, so it computes no run times.
/// </summary>
public class CrontabSchedule
{
    CrontabSchedule(CronStringFormat format, Dictionary<CrontabFieldKind, List<ICronFilter>> filters)
    {
        Format = format;
        Filters = filters;
    }

    public CronStringFormat Format { get; }
    public Dictionary<CrontabFieldKind, List<ICronFilter>> Filters { get; }

    public static CrontabSchedule Parse(string expression, CronStringFormat format = CronStringFormat.Default)
    {
        if (string.IsNullOrWhiteSpace(expression))
            throw new FormatException("A cron expression cannot be empty.");

        var fields = expression.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var kinds = Constants.Fields[format];
        if (fields.Length != kinds.Length)
            throw new FormatException($"'{expression}' has {fields.Length} fields; the format {format} needs {kinds.Length}.");

        var filters = new Dictionary<CrontabFieldKind, List<ICronFilter>>();
        for (var i = 0; i < kinds.Length; i++)
            filters[kinds[i]] = fields[i].Split(',').Select(item => ParseItem(item, kinds[i])).ToList();

        return new CrontabSchedule(format, filters);
    }

    /// <summary>
    /// Items with L or W, which NCrontab.Advanced reads as last-day and nearest-weekday filters,
    /// throw FormatException in this stub from ParseNumber, since they are neither names nor
    /// numbers.
    /// </summary>
    static ICronFilter ParseItem(string item, CrontabFieldKind kind)
    {
        if (item == "*")
            return new AllFilter(kind);

        if (item == "?" && kind is CrontabFieldKind.Day or CrontabFieldKind.DayOfWeek)
            return new BlankDayOfWeekOrDayOfMonthFilter(kind);

        var slash = item.Split('/');
        if (slash.Length == 2)
        {
            var step = ParseNumber(slash[1], 1, int.MaxValue);
            if (slash[0] == "*")
                return new StepFilter(null, null, step, kind);
            var (start, end) = ParseRange(slash[0], kind);
            return new StepFilter(start, end, step, kind);
        }

        var hash = item.Split('#');
        if (hash.Length == 2 && kind == CrontabFieldKind.DayOfWeek)
            return new SpecificDayOfWeekInMonthFilter(ParseValue(hash[0], kind), ParseNumber(hash[1], 1, 5), kind);

        if (slash.Length == 1 && hash.Length == 1)
        {
            var (start, end) = ParseRange(item, kind);
            return end == null ? new SpecificFilter(start, kind) : new RangeFilter(start, end.Value, kind);
        }

        throw new FormatException($"'{item}' is not a valid {kind} item.");
    }

    static (int Start, int? End) ParseRange(string text, CrontabFieldKind kind)
    {
        var parts = text.Split('-');
        if (parts.Length == 1)
            return (ParseValue(parts[0], kind), null);
        if (parts.Length != 2)
            throw new FormatException($"'{text}' is not a valid {kind} range.");

        var start = ParseValue(parts[0], kind);
        var end = ParseValue(parts[1], kind);
        if (end < start)
            throw new FormatException($"'{text}' ends before it starts.");
        return (start, end);
    }

    static int ParseValue(string text, CrontabFieldKind kind)
    {
        var names = kind switch
        {
            CrontabFieldKind.Month => Constants.Months,
            CrontabFieldKind.DayOfWeek => Constants.Days,
            _ => null
        };
        if (names != null && names.TryGetValue(text, out var named))
            return named;

        var (min, max) = Constants.MaximumDateTimeValues[kind];
        return ParseNumber(text, min, max);
    }

    static int ParseNumber(string text, int min, int max)
    {
        if (!int.TryParse(text, out var value) || value < min || value > max)
            throw new FormatException($"'{text}' is not a number from {min} to {max}.");
        return value;
    }
}
