namespace Octopus.Core.Security.Permissions;

/// <summary>Whether an access check let the request through, and why not.</summary>
public record AccessCheckResult(bool IsAllowed, string? Reason)
{
    public static readonly AccessCheckResult Allowed = new(true, null);
}
