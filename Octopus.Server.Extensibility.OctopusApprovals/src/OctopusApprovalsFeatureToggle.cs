using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Server.Extensibility.OctopusApprovals;

/// <summary>
/// Gates the built-in approvals provider. Off unless the toggle source turns it on.
/// </summary>
public class OctopusApprovalsFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner => "Fire and Motion Team";
    public override Instant ToBeRemovedBy => FeatureToggleSignificantDates.EndOfQ4(2026);
    public override string Slug => "octopus-approvals";
}
