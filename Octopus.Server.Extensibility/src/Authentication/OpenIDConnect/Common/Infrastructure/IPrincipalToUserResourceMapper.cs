/*
 * Turns a claims principal from a validated token into a user resource.
 */
using System.Security.Claims;
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure
{
    public interface IPrincipalToUserResourceMapper
    {
        UserResource MapToUserResource(ClaimsPrincipal principal);
    }
}
