/*
 * Feature toggle with slug kubernetes-monitor-rate-limiting. It has no DefaultValue override, so
 * it keeps whatever default the OctopusFeatureToggle base defines.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Observability;

public class KubernetesMonitorRateLimitingFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ2(2026);

    public override string Slug => "kubernetes-monitor-rate-limiting";
}
