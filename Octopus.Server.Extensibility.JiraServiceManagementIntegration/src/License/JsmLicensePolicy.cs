/*
 * Time-limited license policy for the same feature id, built from a clock and a display name made
 * of the provider descriptor's full name followed by " Integration".
 */
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Time;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.License;

public class JsmLicensePolicy(IClock clock) : TimeLimitedLicencePolicy(clock,
    $"{new JsmProviderDescriptor().FullName} Integration")
{
    public override LicenseFeatureId Id => JsmLicense.LicenseFeatureId;
}
