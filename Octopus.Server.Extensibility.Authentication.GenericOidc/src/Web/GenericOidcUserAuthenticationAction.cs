/*
 * Starts generic OIDC sign-in for the POST on the authenticate URI. It binds the shared
 * UserAuthenticationAction to the generic configuration store and to the generic authorization
 * endpoint URL builder. The base builds the redirect to the identity provider from those, using
 * the discovered issuer configuration.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcUserAuthenticationAction : UserAuthenticationAction<IGenericOidcConfigurationStore>
    {
        /// <summary>
        /// Takes the generic URL builder interface so that the container supplies the
        /// implementation registered for this plugin, and passes every dependency to the base
        /// unchanged.
        /// </summary>
        public GenericOidcUserAuthenticationAction(ISystemLog log,
            IGenericOidcConfigurationStore configurationStore,
            IIdentityProviderConfigDiscoverer identityProviderConfigDiscoverer,
            IGenericOidcAuthorizationEndpointUrlBuilder urlBuilder,
            IApiActionModelBinder modelBinder,
            IAuthenticationConfigurationStore authenticationConfigurationStore,
            IMediator mediator
            ) : base(log, configurationStore, identityProviderConfigDiscoverer, urlBuilder, modelBinder, authenticationConfigurationStore, mediator)
        {
        }
    }
}
