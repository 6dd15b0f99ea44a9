/*
 * An auth-token handler interface for the generic OpenID Connect provider, adding no members.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens
{
    public interface IGenericOidcAuthTokenHandler : IAuthTokenHandler
    {
    }
}
