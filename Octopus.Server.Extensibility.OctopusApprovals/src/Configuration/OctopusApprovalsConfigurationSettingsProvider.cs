/*
 * Exposes the Octopus Approvals configuration to the server's settings system by wrapping the
 * configuration store. It takes its id from the map and its name and description from the store,
 * and leaves resource conversion to the mapper.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    class OctopusApprovalsConfigurationSettingsProvider : ExtensionConfigurationSettingsProvider<OctopusApprovalsConfiguration, OctopusApprovalsConfigurationResource, IOctopusApprovalsConfigurationStore>, IOctopusApprovalsConfigurationSettings
    {
        public OctopusApprovalsConfigurationSettingsProvider(IOctopusApprovalsConfigurationStore configurationDocumentStore) : base(configurationDocumentStore)
        {
        }

        public override string Id => ApprovalsConfigurationMap.Id;
        public override string ConfigurationSetName => OctopusApprovalsConfigurationStore.ConfigurationSetName;
        public override string Description => OctopusApprovalsConfigurationStore.ConfigurationSetDescription;

        public override async ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken)
        {
            // Reads the enabled flag asynchronously from the store rather than through the store's
            // synchronous IsEnabled.
            var isEnabled = await ConfigurationDocumentStore.GetIsEnabledAsync(cancellationToken);

            // Returns a single-entry list, with the enabled flag filling both value arguments of
            // the ConfigurationValue.
            return new List<IConfigurationValue>
            {
                new ConfigurationValue<bool>("Octopus.OctopusApprovals.IsEnabled", isEnabled, isEnabled, "Is Enabled")
            };
        }

        /// <summary>
        /// Both overrides forward to the static mapper, so any change to which fields round-trip is
        /// made there.
        /// </summary>
        protected override OctopusApprovalsConfigurationResource MapToResource(OctopusApprovalsConfiguration model)
        {
            return OctopusApprovalsConfigurationMapper.MapToResource(model);
        }

        protected override void ModifyModel(OctopusApprovalsConfigurationResource resource, OctopusApprovalsConfiguration model)
        {
            OctopusApprovalsConfigurationMapper.ModifyModel(resource, model);
        }
    }
}
