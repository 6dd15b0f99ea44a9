/*
 * Uses the shared identity creator unchanged except for the provider name, which is taken from the
 * generic OpenID Connect authentication provider.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Identities
{
    class GenericOidcIdentityCreator : IdentityCreator, IGenericOidcIdentityCreator
    {
        protected override string ProviderName => GenericOidcAuthenticationProvider.ProviderName;
    }
}
