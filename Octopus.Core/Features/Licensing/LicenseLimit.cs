namespace Octopus.Core.Features.Licensing;

/// <summary>A count a licence allows, or no limit.</summary>
public class LicenseLimit(int? limit)
{
    public int? Limit { get; } = limit;
    public bool IsUnlimited => Limit == null;
}
