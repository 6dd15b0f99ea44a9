// Stand-in for NCrontab.Advanced (not served): the fields of a cron expression.
namespace NCrontab.Advanced.Enumerations;

public enum CrontabFieldKind
{
    Second,
    Minute,
    Hour,
    Day,
    Month,
    DayOfWeek,
    Year
}
