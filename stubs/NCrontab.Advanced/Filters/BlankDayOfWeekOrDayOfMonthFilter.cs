// Stand-in for NCrontab.Advanced (not served): "?", no particular value of the day or day-of-week field.
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class BlankDayOfWeekOrDayOfMonthFilter(CrontabFieldKind kind) : ICronFilter
{
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString() => "?";
}
