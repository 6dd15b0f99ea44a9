// Stand-in for the feature toggle service, which this machine does not have: each toggle answers
// as the settings set it (Octopus:FeatureToggles:<ToggleName>, e.g. the environment variable
// OCTOPUS__FeatureToggles__OctopusApprovalsFeatureToggle=true), and its own DefaultValue otherwise.
using Octopus.FeatureToggles;

namespace Octopus.Server.Approvals;

class SettingsFeatureToggleSource(IConfiguration configuration) : IInstanceFeatureToggleSource, IOctopusFeatureToggleSource
{
    public bool IsEnabled(InstanceFeatureToggle toggle) => IsSet(toggle);

    public Task<bool> IsEnabled(OctopusFeatureToggle toggle, CancellationToken cancellationToken) => Task.FromResult(IsSet(toggle));

    bool IsSet(FeatureToggle toggle) => configuration.GetValue($"Octopus:FeatureToggles:{toggle.GetType().Name}", toggle.DefaultValue);
}
