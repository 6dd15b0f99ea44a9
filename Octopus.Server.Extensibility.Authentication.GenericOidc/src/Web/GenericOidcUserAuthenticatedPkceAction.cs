/*
 * Handles the GET callback on the redirect URI, the PKCE variant of the sign-in callback, by
 * binding the shared UserAuthenticatedPkceAction to the generic OIDC services. Unlike the
 * form-POST action, it also takes the issuer config discoverer and the mediator, which the base
 * uses for the PKCE flow. The constructor forwards every dependency unchanged, and the only
 * override is the provider name.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Identities;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Infrastructure;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Time;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcUserAuthenticatedPkceAction : UserAuthenticatedPkceAction<IGenericOidcConfigurationStore, IGenericOidcAuthTokenHandler,
        IGenericOidcIdentityCreator>
    {
        /// <summary>
        /// The order of arguments passed to the base must match the base signature; the discoverer
        /// and mediator come after the URL encoder and before the user service.
        /// </summary>
        public GenericOidcUserAuthenticatedPkceAction(ISystemLog log,
            IGenericOidcAuthTokenHandler authTokenHandler,
            IGenericOidcPrincipalToUserResourceMapper principalToUserResourceMapper,
            IGenericOidcConfigurationStore configurationStore,
            IAuthCookieCreator authCookieCreator,
            IInvalidLoginTracker loginTracker,
            ISleep sleep,
            IGenericOidcIdentityCreator identityCreator,
            IUrlEncoder encoder,
            IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer,
            IMediator mediator,
            IUserService service,
            IAuthenticationConfigurationStore authenticationConfigurationStore) : base(log,
            authTokenHandler,
            principalToUserResourceMapper,
            configurationStore,
            authCookieCreator,
            loginTracker,
            sleep,
            identityCreator,
            encoder,
            identityProviderConfigDiscoverer,
            mediator,
            service,
            authenticationConfigurationStore)
        {
        }

        /// <summary>
        /// Must match the provider name used by the form-POST action so that both callbacks
        /// attribute users to the same provider.
        /// </summary>
        protected override string ProviderName => GenericOidcAuthenticationProvider.ProviderName;
    }
}
