using NodaTime;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>A resource not reported for longer than the threshold is stale.</summary>
public static class StaleResourceCalculator
{
    public static readonly Duration StaleThreshold = Duration.FromMinutes(5);

    public static bool IsStaleResource(Instant now, Instant? lastUpdated)
        => lastUpdated is { } updated && now - updated > StaleThreshold;
}
