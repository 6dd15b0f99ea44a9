namespace Octopus.Core.Features.Licensing.LicenseKeys;

/// <summary>A feature that a licence key may grant.</summary>
public interface ILicenseFeature
{
}
