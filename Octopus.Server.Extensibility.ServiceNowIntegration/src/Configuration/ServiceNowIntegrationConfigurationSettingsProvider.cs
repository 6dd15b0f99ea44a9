/*
 * Connects the ServiceNow integration settings to the extension configuration framework. It hands
 * the configuration store to the generic base provider and takes its name and description from the
 * store's static fields. It sends model-to-resource conversion in both directions to
 * ServiceNowIntegrationConfigurationMapper.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Configuration
{
    class ServiceNowIntegrationConfigurationSettingsProvider : ExtensionConfigurationSettingsProvider<ServiceNowIntegrationConfiguration, ServiceNowIntegrationConfigurationResource, IServiceNowIntegrationConfigurationStore>, IServiceNowIntegrationConfigurationSettings
    {
        public ServiceNowIntegrationConfigurationSettingsProvider(IServiceNowIntegrationConfigurationStore configurationDocumentStore) : base(configurationDocumentStore)
        {
        }
        
        /// <summary>
        /// This is the same string value as the store's SingletonId.
        /// </summary>
        public override string Id => "servicenow-integration";
        public override string ConfigurationSetName => ServiceNowIntegrationConfigurationStore.ConfigurationSetName;
        public override string Description => ServiceNowIntegrationConfigurationStore.ConfigurationSetDescription;

        /// <summary>
        /// Only the enabled flag is reported here. The connections and the work-notes flag do not
        /// appear in this list.
        /// </summary>
        public override async ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken)
        {
            var isEnabled = await ConfigurationDocumentStore.GetIsEnabledAsync(cancellationToken);

            // The same isEnabled value fills both value arguments of ConfigurationValue, under the
            // key "Octopus.ServiceNowIntegration.IsEnabled".
            return new List<IConfigurationValue>
            {
                new ConfigurationValue<bool>("Octopus.ServiceNowIntegration.IsEnabled", isEnabled, isEnabled, "Is Enabled"),
            };
        }

        protected override ServiceNowIntegrationConfigurationResource MapToResource(ServiceNowIntegrationConfiguration model)
        {
            return ServiceNowIntegrationConfigurationMapper.MapToResource(model);
        }

        protected override void ModifyModel(ServiceNowIntegrationConfigurationResource resource, ServiceNowIntegrationConfiguration model)
        {
            ServiceNowIntegrationConfigurationMapper.ModifyModel(resource, model);
        }
    }
}
