namespace Octopus.Core.Features.Licensing;

/// <summary>The licence in force: its effective key.</summary>
public class LicenseStatus(LicenseKey effectiveLicenseKey)
{
    public LicenseKey EffectiveLicenseKey { get; } = effectiveLicenseKey;
}
