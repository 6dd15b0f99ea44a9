/*
 * Feature toggle with slug octopus-permissions-controller, on by default because DefaultValue is
 * true; the injected source is passed to the OctopusFeatureToggle base.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Observability;

public class OctopusPermissionsControllerFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);

    public override string Slug => "octopus-permissions-controller";
    public override bool DefaultValue => true;
}
