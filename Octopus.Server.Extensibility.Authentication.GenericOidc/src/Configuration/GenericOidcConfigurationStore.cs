/*
 * The configuration store for the generic OpenID Connect provider, reusing the shared store and
 * fixing its document id and callback path. It also holds the set name and description that the
 * settings provider reports.
 */
using Octopus.Data.Storage.Configuration;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    class GenericOidcConfigurationStore : OpenIDConnectConfigurationStore<GenericOidcConfiguration>, IGenericOidcConfigurationStore
    {
        public const string ConfigurationSetName = "OpenID Connect";
        public const string ConfigurationSetDescription = "Sign-in with a generic OpenID Connect identity provider.";

        public GenericOidcConfigurationStore(IConfigurationStore configurationStore) : base(configurationStore)
        {
        }

        public override string Id => GenericOidcConfiguration.SingletonId;

        /// <summary>
        /// A server-relative path ending in the provider name. It is fixed here rather than read
        /// from settings.
        /// </summary>
        public override string RedirectUri => "/api/users/authenticatedToken/GenericOidc";
    }
}
