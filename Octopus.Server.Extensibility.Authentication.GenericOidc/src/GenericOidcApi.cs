/*
 * Adds the HTTP routes for generic OpenID Connect sign-in on top of the shared
 * OpenIDConnectModule. A POST to the provider's authenticate URI starts the login. The redirect
 * URI takes two callbacks: a POST handled by the standard action and a GET handled by the PKCE
 * action. All three routes use the anonymous-when-enabled invocation bound to the generic store,
 * under the "OpenIDConnect" feature.
 */
using Octopus.Server.Extensibility.Authentication.Extensions;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Identities;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Web;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc
{
    /// <summary>
    /// Defines the Generic API endpoints
    /// </summary>
    class GenericOidcApi : OpenIDConnectModule<GenericOidcUserAuthenticationAction,
        IGenericOidcConfigurationStore,
        GenericOidcUserAuthenticatedAction,
        IGenericOidcAuthTokenHandler,
        IGenericOidcIdentityCreator>
    {
        /// <summary>
        /// The toggle is read only here, so a change to it has no effect on an instance that
        /// already exists.
        /// </summary>
        public GenericOidcApi(IGenericOidcConfigurationStore configurationStore,
            GenericOidcAuthenticationProvider authenticationProvider,
            GenericOidcFeatureToggle featureToggle) : base(configurationStore, authenticationProvider)
        {
            // Returning early keeps whatever the base constructor set up but adds no generic OIDC
            // routes.
            if (!featureToggle.IsEnabled)
                return;

            Add<GenericOidcUserAuthenticationAction>("POST", authenticationProvider.AuthenticateUri, RouteCategory.Website, new AnonymousWhenEnabledEndpointInvocation<IGenericOidcConfigurationStore>(), feature: "OpenIDConnect");
            Add<GenericOidcUserAuthenticatedAction>("POST", configurationStore.RedirectUri, RouteCategory.Website, new AnonymousWhenEnabledEndpointInvocation<IGenericOidcConfigurationStore>(), feature: "OpenIDConnect");
            // The path is the same as the POST route above; only the HTTP verb decides which
            // action handles the callback.
            Add<GenericOidcUserAuthenticatedPkceAction>("GET", configurationStore.RedirectUri, RouteCategory.Website, new AnonymousWhenEnabledEndpointInvocation<IGenericOidcConfigurationStore>(), feature: "OpenIDConnect");
        }
    }
}
