/*
 * Extends the generic extension configuration store with JSM accessors for the configured
 * connections and for whether the integration and its work notes are enabled.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration
{
    public interface IJiraServiceManagementIntegrationConfigurationStore : IExtensionConfigurationStore<JiraServiceManagementIntegrationConfiguration>
    {
        List<Connection> GetConnections();
        bool IsEnabled();
        bool WorkNotesIsEnabled();
    }
}
