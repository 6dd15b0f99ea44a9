/*
 * Reports the number of configured ServiceNow connections as system telemetry under the
 * "servicenowconnections" key.
 */
using Octopus.Core.Features.Telemetry.Collectors;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Telemetry;

public class ServiceNowConnectionsCollector : ISystemTelemetryCollector
{
    private readonly IServiceNowIntegrationConfigurationStore configurationStore;

    public ServiceNowConnectionsCollector(IServiceNowIntegrationConfigurationStore configurationStore)
    {
        this.configurationStore = configurationStore;
    }

    public string TelemetryKey => "servicenowconnections";

    public async Task<KeyValuePair<string, object>> Collect(CancellationToken cancellationToken)
    {
        // The count is read synchronously. Awaiting a completed task only lets the method satisfy
        // its async signature.
        await Task.CompletedTask;
        return new KeyValuePair<string, object>(TelemetryKey, configurationStore.GetConnections().Count);
    }
}
