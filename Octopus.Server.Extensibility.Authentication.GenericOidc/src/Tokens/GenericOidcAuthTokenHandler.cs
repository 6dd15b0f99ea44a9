/*
 * Binds the shared roles-aware OpenID Connect token handler to the generic OIDC configuration
 * store, key retriever and issuer config discoverer.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens
{
    /// <summary>
    /// Adds no logic of its own. The constructor passes its dependencies to the base in the base's
    /// order, and all token handling happens there.
    /// </summary>
    class GenericOidcAuthTokenHandler : OpenIDConnectAuthTokenWithRolesHandler<IGenericOidcConfigurationStore, IGenericOidcKeyRetriever, IIdentityProviderConfigDiscoverer>, IGenericOidcAuthTokenHandler
    {
        public GenericOidcAuthTokenHandler(ISystemLog log,
            IGenericOidcConfigurationStore configurationStore,
            IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer,
            IGenericOidcKeyRetriever keyRetriever) : base(log, configurationStore, identityProviderConfigDiscoverer, keyRetriever)
        {
        }
    }
}
