// Stand-in for NCrontab.Advanced (not served): "*", every value of the field.
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class AllFilter(CrontabFieldKind kind) : ICronFilter
{
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString() => "*";
}
