// Stand-in for NCrontab.Advanced (not served): every Step-th value from Start, e.g. "*/15", "5/10" or "1-30/2".
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Interfaces;

namespace NCrontab.Advanced.Filters;

public class StepFilter(int? start, int? end, int step, CrontabFieldKind kind) : ICronFilter
{
    public int? Start { get; } = start;
    public int? End { get; } = end;
    public int Step { get; } = step;
    public CrontabFieldKind Kind { get; } = kind;

    public override string ToString()
    {
        var from = Start == null ? "*" : End == null ? $"{Start}" : $"{Start}-{End}";
        return $"{from}/{Step}";
    }
}
