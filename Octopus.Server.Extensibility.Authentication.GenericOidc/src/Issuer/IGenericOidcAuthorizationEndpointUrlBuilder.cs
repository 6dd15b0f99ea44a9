/*
 * An authorization-endpoint URL builder interface for the generic OpenID Connect provider, with no
 * members of its own.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer
{
    public interface IGenericOidcAuthorizationEndpointUrlBuilder : IAuthorizationEndpointUrlBuilder
    {
    }
}
