/*
 * Represents the time-limited license feature for the ServiceNow integration under the shared id
 * "ServiceNowIntegration". Create returns an instance whose ValidTo is the given date, and Id
 * returns that static id.
 */
using NodaTime;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.License
{
    public class ServiceNowLicense : TimeLimitedLicenseFeature
    {
        public static readonly LicenseFeatureId LicenseFeatureId = new LicenseFeatureId("ServiceNowIntegration");

        public static ServiceNowLicense Create(LocalDate validTo)
        {
            var helmExecutionLicense = new ServiceNowLicense() {ValidTo = validTo};

            return helmExecutionLicense;
        }

        public override LicenseFeatureId Id => LicenseFeatureId;
    }
}
