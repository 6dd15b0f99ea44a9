// Stand-in for the feature toggle service, which this machine does not have: every toggle answers
// its own DefaultValue, and no setting changes that.
using Octopus.FeatureToggles;

namespace Octopus.Server.Approvals;

class DefaultValueFeatureToggleSource : IInstanceFeatureToggleSource, IOctopusFeatureToggleSource
{
    public bool IsEnabled(InstanceFeatureToggle toggle) => toggle.DefaultValue;

    public Task<bool> IsEnabled(OctopusFeatureToggle toggle, CancellationToken cancellationToken) => Task.FromResult(toggle.DefaultValue);
}
