namespace Octopus.Core.Features.Licensing;

/// <summary>Whether the licence in force allows a change, and why not.</summary>
public class LicenseCheckResult(bool isValid, string? reason = null)
{
    public bool IsValid { get; } = isValid;
    public string? Reason { get; } = reason;
}
