using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Core.Features.Licensing;

/// <summary>Answers what the installed licence allows.</summary>
public interface ILicenseChecker
{
    bool CanUseFeature<TFeature>() where TFeature : ILicenseFeature;
}
