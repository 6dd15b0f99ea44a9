/*
 * Supplies the environment-settings metadata for the ServiceNow extension: a single boolean
 * "Change Controlled" property. The base class exposes it through Properties only while the
 * configuration store reports the integration enabled, and returns an empty list otherwise.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Extensions.Model.Environments;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata
{
    public class ServiceNowEnvironmentExtensionSettingsMetadata : ServiceNowMetadataBase, IContributeDeploymentEnvironmentSettingsMetadata
    {

        public ServiceNowEnvironmentExtensionSettingsMetadata(IServiceNowIntegrationConfigurationStore snowStore) :  base(snowStore)
        {

        }
        
        protected override List<PropertyMetadata> GetPropertyMetadata()
        {
            return new List<PropertyMetadata>
            {
                new()
                {
                    // Uses the same name constant as the project's change-controlled property, so
                    // environment and project flags share the key ServiceNowChangeControlled.
                    Name = ChangeControlledPropertyMetadataName,
                    Type = "bool",
                    DisplayInfo = new DisplayInfo
                    {
                        Label = "Change Controlled",
                        Description = "If enabled, deployments from change controlled projects to this environment will require an approved change request.",
                        ExtendedDescription = "Define which projects are change controlled in each project’s settings."
                    }
                }
            };
        }
    }
}
