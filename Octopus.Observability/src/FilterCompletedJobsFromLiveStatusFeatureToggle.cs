/*
 * Feature toggle with slug filter-completed-jobs-from-live-status, on by default because
 * DefaultValue is true; the injected source is passed to the OctopusFeatureToggle base.
 */
using NodaTime;
using Octopus.FeatureToggles;

namespace Octopus.Observability;

public class FilterCompletedJobsFromLiveStatusFeatureToggle(IOctopusFeatureToggleSource source) : OctopusFeatureToggle(source)
{
    public override string Owner { get; } = "Modern Deployments Team";
    public override Instant ToBeRemovedBy { get; } = FeatureToggleSignificantDates.EndOfQ1(2026);

    public override string Slug => "filter-completed-jobs-from-live-status";
    public override bool DefaultValue => true;
}
