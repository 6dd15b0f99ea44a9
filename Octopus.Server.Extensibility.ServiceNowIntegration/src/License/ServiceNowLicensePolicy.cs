/*
 * Applies the time-limited license policy to the ServiceNow feature id, using the injected clock
 * and a name made of the provider descriptor's FullName plus " Integration".
 */
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Time;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.License
{
    public class ServiceNowLicensePolicy : TimeLimitedLicencePolicy
    {
        public ServiceNowLicensePolicy(IClock clock)
            : base(clock, new ServiceNowProviderDescriptor().FullName + " Integration")
        {
        }

        public override LicenseFeatureId Id => ServiceNowLicense.LicenseFeatureId;
    }
}
