/*
 * Base for a provider's route registration that ties the sign-in flow's type parameters together.
 * The action that starts a sign-in and the action that handles the callback must both use the same
 * store, and the callback action is bound to the token handler and identity creator types named
 * here. The module keeps the store and the provider so that subclasses can use them when they
 * register their routes.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common
{
    /// <summary>
    /// The routes of an OpenID Connect provider: the sign-in start and the callback that the
    /// provider sends the browser back to. Subclasses add them.
    /// </summary>
    public abstract class OpenIDConnectModule<TAuthenticationAction, TStore, TAuthenticatedAction, TAuthTokenHandler, TIdentityCreator> : RegistersEndpoints
        where TAuthenticationAction : UserAuthenticationAction<TStore>
        where TStore : IOpenIDConnectConfigurationStore
        where TAuthenticatedAction : UserAuthenticatedAction<TStore, TAuthTokenHandler, TIdentityCreator>
        where TAuthTokenHandler : IAuthTokenHandler
        where TIdentityCreator : IIdentityCreator
    {
        protected OpenIDConnectModule(TStore configurationStore, OpenIDConnectAuthenticationProvider<TStore> authenticationProvider)
        {
            ConfigurationStore = configurationStore;
            AuthenticationProvider = authenticationProvider;
        }

        protected TStore ConfigurationStore { get; }
        protected OpenIDConnectAuthenticationProvider<TStore> AuthenticationProvider { get; }
    }
}
