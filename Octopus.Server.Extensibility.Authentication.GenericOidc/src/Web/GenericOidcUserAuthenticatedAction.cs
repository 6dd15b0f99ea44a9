/*
 * Handles the form-POST callback on the redirect URI by binding the shared UserAuthenticatedAction
 * to the generic OIDC token handler, configuration store and identity creator. All validation,
 * user lookup or creation, cookie issuing and invalid-login tracking are done by the base. This
 * class only supplies the generic dependencies and the provider name.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Identities;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Infrastructure;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Time;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcUserAuthenticatedAction : UserAuthenticatedAction<IGenericOidcConfigurationStore,
        IGenericOidcAuthTokenHandler,
        IGenericOidcIdentityCreator>
    {
        /// <summary>
        /// The arguments reach the base in the same order the base constructor declares them;
        /// reordering parameters of the same type would silently swap them.
        /// </summary>
        public GenericOidcUserAuthenticatedAction(ISystemLog log,
            IGenericOidcAuthTokenHandler authTokenHandler,
            IGenericOidcPrincipalToUserResourceMapper principalToUserResourceMapper,
            IGenericOidcConfigurationStore configurationStore,
            IAuthCookieCreator authCookieCreator,
            IInvalidLoginTracker loginTracker,
            ISleep sleep,
            IGenericOidcIdentityCreator identityCreator,
            IUrlEncoder encoder,
            IUserService userService,
            IAuthenticationConfigurationStore authenticationConfigurationStore) : base(log,
            authTokenHandler,
            principalToUserResourceMapper,
            configurationStore,
            authCookieCreator,
            loginTracker,
            sleep,
            identityCreator,
            encoder,
            userService,
            authenticationConfigurationStore)
        {
        }

        /// <summary>
        /// Resolves to the same "OpenID Connect" constant the provider and login parameters handler
        /// use, so identities and log entries name one provider.
        /// </summary>
        protected override string ProviderName => Extensibility.Authentication.GenericOidc.GenericOidcAuthenticationProvider.ProviderName;
    }
}
