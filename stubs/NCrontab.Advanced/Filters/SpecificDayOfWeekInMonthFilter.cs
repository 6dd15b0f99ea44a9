// Stand-in for NCrontab.Advanced (not served): the n-th given weekday of the month, e.g. "1#2".
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class SpecificDayOfWeekInMonthFilter(int dayOfWeek, int weekNumber, CrontabFieldKind kind) : ICronFilter
{
    public int DayOfWeek { get; } = dayOfWeek;
    public int WeekNumber { get; } = weekNumber;
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString() => $"{DayOfWeek}#{WeekNumber}";
}
