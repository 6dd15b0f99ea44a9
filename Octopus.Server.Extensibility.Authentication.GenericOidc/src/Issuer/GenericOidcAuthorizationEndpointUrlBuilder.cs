/*
 * Runs the shared authorization endpoint URL builder against the generic OpenID Connect
 * configuration store, so the URL comes from this provider's settings. The URL encoder is handed
 * to the base class unchanged.
 */
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer
{
    class GenericOidcAuthorizationEndpointUrlBuilder : AuthorizationEndpointUrlBuilder<IGenericOidcConfigurationStore>, IGenericOidcAuthorizationEndpointUrlBuilder
    {
        public GenericOidcAuthorizationEndpointUrlBuilder(IGenericOidcConfigurationStore configurationStore, IUrlEncoder urlEncoder) : base(configurationStore, urlEncoder)
        {
        }
    }
}
