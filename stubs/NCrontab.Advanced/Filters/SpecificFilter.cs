// Stand-in for NCrontab.Advanced (not served): one value of the field, e.g. "5".
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class SpecificFilter(int specificValue, CrontabFieldKind kind) : ICronFilter
{
    public int SpecificValue { get; } = specificValue;
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString() => SpecificValue.ToString();
}
