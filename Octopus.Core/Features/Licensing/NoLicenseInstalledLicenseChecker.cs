// Stand-in for the licence checker: no licence can be installed here, so it always answers that
// none is, and every licensed feature is refused.
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Core.Features.Licensing;

public class NoLicenseInstalledLicenseChecker : ILicenseChecker
{
    public bool CanUseFeature<TFeature>() where TFeature : ILicenseFeature => false;
}
