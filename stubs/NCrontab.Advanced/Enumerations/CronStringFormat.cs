// Stand-in for NCrontab.Advanced (not served): which optional fields an expression carries.
namespace NCrontab.Advanced.Enumerations;

public enum CronStringFormat
{
    Default,
    WithYears,
    WithSeconds,
    WithSecondsAndYears
}
