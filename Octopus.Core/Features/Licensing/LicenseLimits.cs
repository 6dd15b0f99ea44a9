using Octopus.Server.MessageContracts;

namespace Octopus.Core.Features.Licensing;

/// <summary>The limits of the licence in force: the longest release retention it allows.</summary>
public class LicenseLimits(RetentionPeriod maximumRetentionPeriod)
{
    public RetentionPeriod GetEffectiveRetentionPeriod() => maximumRetentionPeriod;
}
