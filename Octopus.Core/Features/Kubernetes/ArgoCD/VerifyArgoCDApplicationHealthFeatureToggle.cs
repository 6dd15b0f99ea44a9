using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Core.Features.Kubernetes.ArgoCD;

/// <summary>Counts an Argo CD application's drift from Git in its live status.</summary>
public class VerifyArgoCDApplicationHealthFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);
    public override string Slug => "verify-argocd-application-health";
}
