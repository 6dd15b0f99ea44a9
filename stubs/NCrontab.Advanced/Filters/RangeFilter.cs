// Stand-in for NCrontab.Advanced (not served): an inclusive range of the field, e.g. "1-5".
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class RangeFilter(int start, int end, CrontabFieldKind kind) : ICronFilter
{
    public int Start { get; } = start;
    public int End { get; } = end;
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString() => $"{Start}-{End}";
}
