/*
 * Keeps the ServiceNow integration settings as one configuration document under the fixed Id
 * "servicenow-integration", built on the generic extension configuration store. Each read helper
 * pulls a single property from that document through GetProperty.
 */
using System.Collections.Generic;
using Octopus.Data.Storage.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    class ServiceNowIntegrationConfigurationStore : ExtensionConfigurationStore<ServiceNowIntegrationConfiguration>, IServiceNowIntegrationConfigurationStore
    {
        public const string SingletonId = "servicenow-integration";
        /// <summary>
        /// The settings provider reads these two static fields for its ConfigurationSetName and
        /// Description.
        /// </summary>
        public static string ConfigurationSetName = "ServiceNow Integration";
        public static string ConfigurationSetDescription = "ServiceNow Integration settings.";

        public ServiceNowIntegrationConfigurationStore(IConfigurationStore configurationStore) : base(configurationStore)
        {
        }
        
        public override string Id => SingletonId;

        /// <summary>
        /// Each accessor makes its own GetProperty call, so reading the connections, the enabled
        /// flag and the work-notes flag takes three separate reads of the document.
        /// </summary>
        public List<ServiceNowIntegrationConnection> GetConnections() => GetProperty(doc => doc.Connections);
        public bool IsEnabled() => GetProperty(doc => doc.IsEnabled);
        public bool WorkNotesIsEnabled() => GetProperty(doc => doc.WorkNotesIsEnabled);

    }
}
