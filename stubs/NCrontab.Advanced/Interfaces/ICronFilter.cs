// Stand-in for NCrontab.Advanced (not served): one comma-separated item of a field. ToString gives
// the item back in cron syntax.
using NCrontab.Advanced.Enumerations;

namespace NCrontab.Advanced.Interfaces;

public interface ICronFilter
{
    CrontabFieldKind Kind { get; }
}
