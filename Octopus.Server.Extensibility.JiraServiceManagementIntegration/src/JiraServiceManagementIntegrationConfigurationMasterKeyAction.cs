/*
 * Tells the master-key action base which configuration document to process, the integration's
 * singleton configuration, and limits handling to configurations where at least one connection
 * holds a token.
 */
using System.Linq;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.MasterKey;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration;

class JiraServiceManagementIntegrationConfigurationMasterKeyAction(IMasterKeyActionExtensionConfigurationDocumentStore store)
    : AbstractExtensionConfigurationMasterKeyAction<JiraServiceManagementIntegrationConfiguration>(store)
{
    protected override string Id => JiraServiceManagementIntegrationConfigurationStore.SingletonId;

    protected override bool ShouldHandle(JiraServiceManagementIntegrationConfiguration config)
    {
        // An empty connection list yields false.
        return config.Connections.Any(c => c.Token != null);
    }
}
