/*
 * Connects the integration's single stored settings document to the server's settings framework.
 * The provider's id, name and description are the store's static strings, and the reported values
 * are read through the store. Conversion between the stored document and the API resource goes to
 * the static mapper in both directions. The base class calls these overrides and this class only
 * supplies them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

internal class JiraServiceManagementIntegrationConfigurationSettingsProvider :
    ExtensionConfigurationSettingsProvider<JiraServiceManagementIntegrationConfiguration,
        JiraServiceManagementIntegrationConfigurationResource, IJiraServiceManagementIntegrationConfigurationStore>,
    IJiraServiceManagementIntegrationConfigurationSettings
{
    public JiraServiceManagementIntegrationConfigurationSettingsProvider(IJiraServiceManagementIntegrationConfigurationStore configurationDocumentStore) : base(configurationDocumentStore)
    {
    }

    /// <summary>
    /// Reusing the store's static strings keeps the provider's id, name and description in step
    /// with the store.
    /// </summary>
    public override string Id => JiraServiceManagementIntegrationConfigurationStore.SingletonId;
    public override string ConfigurationSetName => JiraServiceManagementIntegrationConfigurationStore.ConfigurationSetName;
    public override string Description => JiraServiceManagementIntegrationConfigurationStore.ConfigurationSetDescription;

    /// <summary>
    /// Only the on/off flag is reported as a configuration value. Connections, and the tokens
    /// inside them, are never listed here.
    /// </summary>
    public override async ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken)
    {
        var isEnabled = await ConfigurationDocumentStore.GetIsEnabledAsync(cancellationToken);

        // The same isEnabled value is passed twice, once as the value and once as the second
        // argument.
        return new List<IConfigurationValue>
            { new ConfigurationValue<bool>("Octopus.JiraServiceManagementIntegration.IsEnabled", isEnabled, isEnabled, "Is Enabled") };
    }

    protected override JiraServiceManagementIntegrationConfigurationResource MapToResource(JiraServiceManagementIntegrationConfiguration model)
    {
        return JiraServiceManagementIntegrationConfigurationMapper.MapToResource(model);
    }

    /// <summary>
    /// Returns nothing, so every change from the resource has to be written onto the model instance
    /// that is passed in.
    /// </summary>
    protected override void ModifyModel(JiraServiceManagementIntegrationConfigurationResource resource, JiraServiceManagementIntegrationConfiguration model)
    {
        JiraServiceManagementIntegrationConfigurationMapper.ModifyModel(resource, model);
    }
}
