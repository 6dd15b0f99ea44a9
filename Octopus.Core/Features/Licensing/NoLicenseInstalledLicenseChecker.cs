// Stand-in for the licence checker: no licence can be installed here, so it always answers that
// none is, and every licensed feature is refused.
using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Core.Model.Lifecycles.Retention;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Features.Licensing;

public class NoLicenseInstalledLicenseChecker : ILicenseChecker
{
    public bool CanUseFeature<TFeature>() where TFeature : ILicenseFeature => false;

    public LicenseStatus CheckCurrentLicense() => new(new LicenseKey(new LicenseLimit(0)));

    public bool CanSafelyAddProjects(int numberOfProjects) => false;

    public LicenseCheckResult CanSafelySetReleaseRetentionPolicy(ReleaseRetentionPolicy policy)
        => new(false, "No licence is installed.");

    public LicenseLimits GetLicenseLimits() => new(new RetentionPeriod(0, RetentionUnit.Items));

    public bool IsCurrentOctopusCloudLicense() => false;
}
