using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Lifecycles.Retention;

public static class RetentionPeriodExtensions
{
    public static ReleaseRetentionPolicy ToReleaseRetentionPolicy(this RetentionPeriod period) => new(period.QuantityToKeep, period.Unit);
}
