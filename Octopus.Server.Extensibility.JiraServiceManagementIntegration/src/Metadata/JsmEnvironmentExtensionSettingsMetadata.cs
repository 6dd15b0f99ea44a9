/*
 * Describes the environment-level change-controlled setting shown in the settings UI. The base
 * class returns this list only while the integration configuration is enabled, and an empty list
 * otherwise. The property name matches the JSON key of JsmEnvironmentExtensionSettings, so a
 * stored value binds back to that class.
 */
using System.Collections.Generic;
using Octopus.Core.Features.Licensing;
using Octopus.Server.Extensibility.Extensions.Model.Environments;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.Metadata;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

internal class JsmEnvironmentExtensionSettingsMetadata : JsmMetadataBase, IContributeDeploymentEnvironmentSettingsMetadata
{
    public JsmEnvironmentExtensionSettingsMetadata(IJiraServiceManagementIntegrationConfigurationStore configStore, ILicenseChecker licenseChecker) : base(configStore)
    {
    }

    protected override List<PropertyMetadata> GetPropertyMetadata()
    {
        return [
            new PropertyMetadata
            {
                // Uses the shared constant so that environment and project settings read and write
                // the same key.
                Name = ChangeControlledPropertyMetadataName,
                Type = "bool",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Change Controlled",
                    Description = "If enabled, deployments from change controlled projects to this environment will require an approved change request.",
                    ExtendedDescription = "Define which projects are change controlled in each project’s settings."
                }
            }
        ];
    }
}
