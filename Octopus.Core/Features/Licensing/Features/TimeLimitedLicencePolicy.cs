using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Time;

namespace Octopus.Core.Features.Licensing.Features;

/// <summary>
/// The policy of a time-limited licensed feature: the feature's id and the name it is shown by.
/// </summary>
public abstract class TimeLimitedLicencePolicy
{
    protected TimeLimitedLicencePolicy(IClock clock, string featureName)
    {
        Clock = clock;
        FeatureName = featureName;
    }

    protected IClock Clock { get; }

    public string FeatureName { get; }

    public abstract LicenseFeatureId Id { get; }
}
