using NodaTime;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Core.Features.Licensing.Features;

/// <summary>A licensed feature that holds until the end of its ValidTo date.</summary>
public abstract class TimeLimitedLicenseFeature : ILicenseFeature
{
    public abstract LicenseFeatureId Id { get; }

    public LocalDate ValidTo { get; init; }
}
