namespace Octopus.Core.Features.Licensing;

/// <summary>What a licence key grants: how many projects.</summary>
public class LicenseKey(LicenseLimit projectLimit)
{
    public LicenseLimit ProjectLimit { get; } = projectLimit;
}
