/*
 * Common base for the settings metadata contributors. It exposes the extension id and name from
 * the configuration store's constants and shows the property list only when the integration is
 * enabled. Subclasses supply only the property definitions.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.Metadata;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

internal abstract class JsmMetadataBase
{
    private readonly IJiraServiceManagementIntegrationConfigurationStore configStore;

    // Metadata property names that are common across project and environment scoped settings
    public const string ChangeControlledPropertyMetadataName = "JsmChangeControlled";
    public const string ConnectionIdPropertyMetadataName = "JsmConnectionId";
    public const string RunbookIdsPropertyMetadataName = "JsmRunbookIds";

    protected JsmMetadataBase(IJiraServiceManagementIntegrationConfigurationStore configStore)
    {
        this.configStore = configStore;
    }

    public string ExtensionId => JiraServiceManagementIntegrationConfigurationStore.SingletonId;

    public string ExtensionName => JiraServiceManagementIntegrationConfigurationStore.ConfigurationSetName;

    /// <summary>
    /// Evaluated on every read: GetPropertyMetadata runs only when the configuration store reports
    /// the integration as enabled, so a disabled integration shows no settings at all.
    /// </summary>
    public List<PropertyMetadata> Properties =>
        IsJiraServiceManagementAvailable()
            ? GetPropertyMetadata()
            : [];

    protected abstract List<PropertyMetadata> GetPropertyMetadata();
    protected virtual bool IsJiraServiceManagementAvailable()
    {
        return configStore.IsEnabled();
    }
}
