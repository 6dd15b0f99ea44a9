/*
 * Specializes the shared home-links contributor for the generic OIDC store and provider; all link
 * logic lives in the base class.
 */
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcHomeLinksContributor : OpenIDConnectHomeLinksContributor<IGenericOidcConfigurationStore, GenericOidcAuthenticationProvider>
    {
        public GenericOidcHomeLinksContributor(IGenericOidcConfigurationStore configurationStore,
            GenericOidcAuthenticationProvider authenticationProvider)
            : base(configurationStore, authenticationProvider)
        {
        }
    }
}
