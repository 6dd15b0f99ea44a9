/*
 * Parses the Octopus Approvals license feature from XML by extracting its valid-to date and
 * building the license, under the same feature id as the license class.
 */
using System.Xml.Linq;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Server.Extensibility.OctopusApprovals.License
{
    public class OctopusApprovalsLicenseParser : TimeLimitedLicenseParser
    {
        public override LicenseFeatureId Id => OctopusApprovalsLicense.LicenseFeatureId;

        public override ILicenseFeature TryParse(XElement feature) => OctopusApprovalsLicense.Create(ExtractValidTo(feature));
    }
}
