/*
 * Plugs the ServiceNow integration configuration into the generic master key action base under the
 * "servicenow-integration" id. It opts in only when some stored connection holds a secret.
 */
using Octopus.Server.Extensibility.MasterKey;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration;

internal class ServiceNowIntegrationConfigurationMasterKeyAction : AbstractExtensionConfigurationMasterKeyAction<ServiceNowIntegrationConfiguration>
{
    public ServiceNowIntegrationConfigurationMasterKeyAction(IMasterKeyActionExtensionConfigurationDocumentStore store) : base(store)
    {
    }

    protected override string Id => "servicenow-integration";

    protected override bool ShouldHandle(ServiceNowIntegrationConfiguration config)
    {
        // An empty connection list returns false. A single connection with either an OAuth client
        // secret or a user password is enough to return true.
        return config.Connections.Any(c => c.OAuthClientSecret != null || c.UserPassword != null);
    }
}
