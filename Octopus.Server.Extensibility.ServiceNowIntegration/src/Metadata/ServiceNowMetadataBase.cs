/*
 * Shares the extension id, property name constants and enabled check between the ServiceNow
 * metadata contributors. Properties calls the subclass's GetPropertyMetadata only when
 * IsServiceNowAvailable is true. By default, that asks the configuration store whether the
 * integration is enabled, so a disabled integration contributes no properties.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;

public abstract class ServiceNowMetadataBase(IServiceNowIntegrationConfigurationStore snowStore)
{
    public const string ChangeControlledPropertyMetadataName = "ServiceNowChangeControlled";
    public const string ConnectionIdPropertyMetadataName = "ServiceNowConnectionId";
    public const string RunbookIdsPropertyMetadataName = "ServiceNowRunbookIds";
    private readonly IServiceNowIntegrationConfigurationStore snowStore = snowStore;

    public string ExtensionId => "servicenow-integration";

    public string ExtensionName => ServiceNowIntegrationConfigurationStore.ConfigurationSetName;

    protected abstract List<PropertyMetadata> GetPropertyMetadata();

    /// <summary>
    /// Re-checked on every read rather than cached.
    /// </summary>
    public List<PropertyMetadata> Properties => IsServiceNowAvailable() ? GetPropertyMetadata() : [];

    protected virtual bool IsServiceNowAvailable()
    {
        return snowStore.IsEnabled();
    }
}
