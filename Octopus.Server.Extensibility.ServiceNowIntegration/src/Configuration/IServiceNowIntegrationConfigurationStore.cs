/*
 * Configuration store for the ServiceNow extension. It adds the list of connections and checks on
 * whether the integration and its work notes are enabled.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    public interface IServiceNowIntegrationConfigurationStore : IExtensionConfigurationStore<ServiceNowIntegrationConfiguration>
    {
        List<ServiceNowIntegrationConnection> GetConnections();
        bool IsEnabled();
        bool WorkNotesIsEnabled();
    }
}
