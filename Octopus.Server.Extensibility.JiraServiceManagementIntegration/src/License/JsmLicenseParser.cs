/*
 * Turns a license feature XML element into a JsmLicense by reading its valid-to date with the base
 * parser's helper, under the same feature id that JsmLicense declares.
 */
using System.Xml.Linq;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.License;

public class JsmLicenseParser : TimeLimitedLicenseParser
{
    public override LicenseFeatureId Id => JsmLicense.LicenseFeatureId;
    public override ILicenseFeature TryParse(XElement feature)
    {
        var validTo = ExtractValidTo(feature);
        return JsmLicense.Create(validTo);
    }
}
