namespace Octopus.Core.Model.Users;

/// <summary>
/// The server itself, as the principal of work that no signed-in user started (the start does not
/// hand a request's user to the handlers it calls).
/// </summary>
public class SystemPrincipal : IOctopusPrincipalInternal
{
    public const string SystemUserId = "users-system";

    public string Id => SystemUserId;
}
