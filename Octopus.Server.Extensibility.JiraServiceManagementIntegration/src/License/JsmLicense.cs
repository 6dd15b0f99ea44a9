/*
 * Time-limited license feature for this integration, keyed by a fixed feature id that the parser
 * and the policy also return; Create builds an instance valid until the given date.
 */
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;
using NodaTime;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.License;

public class JsmLicense : TimeLimitedLicenseFeature
{
    public static readonly LicenseFeatureId LicenseFeatureId = new("JiraServiceManagementIntegration");
    public override LicenseFeatureId Id => LicenseFeatureId;

    public static JsmLicense Create(LocalDate validTo)
    {
        return new JsmLicense
        {
            ValidTo = validTo
        };
    }
}
