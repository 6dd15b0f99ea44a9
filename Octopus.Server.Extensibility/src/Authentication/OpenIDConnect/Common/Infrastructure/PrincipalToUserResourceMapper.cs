using System.Security.Claims;
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure
{
    /// <summary>
    /// Reads the standard OpenID Connect claims: the user name is the preferred user name, else
    /// the email address, else the subject; the display name is the principal's name claim.
    /// </summary>
    public abstract class PrincipalToUserResourceMapper : IPrincipalToUserResourceMapper
    {
        public UserResource MapToUserResource(ClaimsPrincipal principal)
        {
            var email = principal.FindFirst("email")?.Value;
            var username = principal.FindFirst("preferred_username")?.Value ?? email ?? principal.FindFirst("sub")?.Value ?? string.Empty;
            return new UserResource
            {
                Username = username,
                EmailAddress = email,
                DisplayName = principal.Identity?.Name ?? username
            };
        }
    }
}
