/*
 * Defines the feature toggle with slug "kubernetes-monitor" and a default of true, reading its
 * value through the source passed to the base class.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Observability;

public class KubernetesMonitorFeatureToggle : OctopusFeatureToggle
{
    public override string Owner { get; } = "Modern Deployments Team";
    /// <summary>
    /// Both are getter-only auto-properties, so each instance fixes its owner and removal deadline
    /// when it is constructed.
    /// </summary>
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);

    public KubernetesMonitorFeatureToggle(IOctopusFeatureToggleSource source) : base(source)
    {
    }

    public override string Slug => "kubernetes-monitor";
    public override bool DefaultValue => true;
}
