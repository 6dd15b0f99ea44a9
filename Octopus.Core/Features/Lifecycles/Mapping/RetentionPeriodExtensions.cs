/*
 * Maps a retention period to a release retention policy with the same quantity to keep and unit.
 */
using Octopus.Core.Model.Lifecycles.Retention;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Features.Lifecycles.Mapping;

public static class RetentionPeriodExtensions
{
    public static ReleaseRetentionPolicy ToReleaseRetentionPolicy(this RetentionPeriod period) => new(period.QuantityToKeep, period.Unit);
}
