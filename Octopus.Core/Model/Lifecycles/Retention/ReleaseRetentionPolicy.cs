using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Lifecycles.Retention;

/// <summary>How many releases (or days of them) a lifecycle or phase keeps; or all of them.</summary>
public class ReleaseRetentionPolicy(int quantityToKeep, RetentionUnit unit, bool shouldKeepForever = false)
{
    public int QuantityToKeep { get; } = quantityToKeep;
    public RetentionUnit Unit { get; } = unit;
    public bool ShouldKeepForever { get; } = shouldKeepForever;
}
