using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Keeps the live-status manifests and patches in the database instead of the attachment store.</summary>
public class StoreKLOSManifestsInTheDatabaseFeatureToggle : EnvironmentVariableOnlyFeatureToggle
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);
}
