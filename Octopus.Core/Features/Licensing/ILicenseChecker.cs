/*
 * Declares what callers may ask of the installed licence: licensed features, project count,
 * release retention, its limits, and whether it is a cloud licence.
 */
using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Core.Model.Lifecycles.Retention;

namespace Octopus.Core.Features.Licensing;

/// <summary>Answers what the installed licence allows.</summary>
public interface ILicenseChecker
{
    bool CanUseFeature<TFeature>() where TFeature : ILicenseFeature;
    LicenseStatus CheckCurrentLicense();
    bool CanSafelyAddProjects(int numberOfProjects);
    LicenseCheckResult CanSafelySetReleaseRetentionPolicy(ReleaseRetentionPolicy policy);
    LicenseLimits GetLicenseLimits();
    bool IsCurrentOctopusCloudLicense();
}
