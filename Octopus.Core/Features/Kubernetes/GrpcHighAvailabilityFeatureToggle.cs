using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Keeps the agents' sessions in the distributed cache, so that any server node can serve them.</summary>
public class GrpcHighAvailabilityFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);
    public override string Slug => "grpc-high-availability";
}
