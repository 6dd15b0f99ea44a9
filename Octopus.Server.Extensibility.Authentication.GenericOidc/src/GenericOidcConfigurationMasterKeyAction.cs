/*
 * Marks the generic OIDC configuration document, identified by "authentication-generic-oidc", for
 * master-key processing only when it holds a client secret.
 */
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.MasterKey;
using Octopus.Server.Extensibility.MasterKey;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc
{
    class GenericOidcConfigurationMasterKeyAction : AbstractExtensionConfigurationMasterKeyAction<GenericOidcConfiguration>
    {
        public GenericOidcConfigurationMasterKeyAction(IMasterKeyActionExtensionConfigurationDocumentStore store) : base(store)
        {
        }

        protected override string Id => "authentication-generic-oidc";

        protected override bool ShouldHandle(GenericOidcConfiguration config)
        {
            // False for a null configuration and for one whose ClientSecret is null; any non-null
            // secret, even an empty one, returns true.
            return config is { ClientSecret: not null };
        }
    }
}
