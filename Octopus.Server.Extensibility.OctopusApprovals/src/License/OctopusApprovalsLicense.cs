/*
 * Represents the Octopus Approvals license feature as a time-limited feature under a shared static
 * id, built through Create with the date it stays valid until.
 */
using NodaTime;
using Octopus.Core.Features.Licensing.Features;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Server.Extensibility.OctopusApprovals.License
{
    public class OctopusApprovalsLicense : TimeLimitedLicenseFeature
    {
        public static readonly LicenseFeatureId LicenseFeatureId = new("OctopusApprovals");

        public override LicenseFeatureId Id => LicenseFeatureId;

        public static OctopusApprovalsLicense Create(LocalDate validTo)
        {
            return new OctopusApprovalsLicense
            {
                ValidTo = validTo
            };
        }
    }
}
