/*
 * Parses the ServiceNow license feature from license XML by passing the base ExtractValidTo result
 * to ServiceNowLicense.Create, and reports that license's feature id.
 */
using System.Xml.Linq;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.License
{
    public class ServiceNowLicenseParser : TimeLimitedLicenseParser
    {
        public override LicenseFeatureId Id => ServiceNowLicense.LicenseFeatureId;

        public override ILicenseFeature TryParse(XElement feature)
        {
            return ServiceNowLicense.Create(ExtractValidTo(feature));
        }
    }
}
