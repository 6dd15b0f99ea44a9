using Octopus.Core.Resources.Triggers;

namespace Octopus.Core.Model.Triggers;

/// <summary>The base of the stored TriggerFilter kinds, told apart by their FilterType.</summary>
public abstract class TriggerFilter
{
    public abstract TriggerFilterType FilterType { get; }
}
