/*
 * Adds a link to the provider's sign-in start to the API's root document, but only while the
 * provider's settings say it is enabled. The link key is made from the provider's FilenamePrefix,
 * so each provider built on this class contributes its own entry.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// Links the provider's sign-in start from the API's root document while the provider is
    /// switched on.
    /// </summary>
    public abstract class OpenIDConnectHomeLinksContributor<TStore, TAuthProvider> : IHomeLinksContributor
        where TStore : IOpenIDConnectConfigurationStore
        where TAuthProvider : OpenIDConnectAuthenticationProvider<TStore>
    {
        readonly TStore configurationStore;
        readonly TAuthProvider authenticationProvider;

        protected OpenIDConnectHomeLinksContributor(TStore configurationStore, TAuthProvider authenticationProvider)
        {
            this.configurationStore = configurationStore;
            this.authenticationProvider = authenticationProvider;
        }

        public IDictionary<string, string> GetLinksToContribute()
        {
            var links = new Dictionary<string, string>();
            // When the provider is disabled, this returns an empty dictionary rather than null.
            // When it is enabled, a FilenamePrefix of "Foo" yields the key "Authenticate_Foo",
            // mapped to the provider's AuthenticateUri.
            if (configurationStore.GetIsEnabled())
                links[$"Authenticate_{authenticationProvider.FilenamePrefix}"] = authenticationProvider.AuthenticateUri;
            return links;
        }
    }
}
