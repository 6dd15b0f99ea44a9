/*
 * Reuses the shared principal-to-user mapping as it is, under an interface specific to the generic
 * OpenID Connect provider.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Infrastructure
{
    class GenericOidcPrincipalToUserResourceMapper : PrincipalToUserResourceMapper, IGenericOidcPrincipalToUserResourceMapper
    {
    }
}
