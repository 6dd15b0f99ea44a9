/*
 * Feature toggle with slug hide-live-status-with-no-resources, on by default because DefaultValue
 * is true; the injected source is passed to the OctopusFeatureToggle base.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Observability;

public class HideLiveStatusWithNoResourcesFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ2(2026);

    public override string Slug => "hide-live-status-with-no-resources";
    public override bool DefaultValue => true;
}
