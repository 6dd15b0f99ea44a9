/*
 * Turns a monitor's container-log fetch response into a command that updates the matching log
 * session. Each log line's timestamp becomes a NodaTime Instant, the session id is wrapped as a
 * ContainerLogSessionId, and the response's error is mapped into MonitorError.
 */
using System.Linq;
using NodaTime.Extensions;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Server.MessageContracts.Features.Observability;

namespace Octopus.Observability.Mappers;

public static class ContainerLogsMapper
{
    public static ContainerLogLineResource MapContainerLogLineResource(LogLine logLine)
        => new(logLine.Timestamp.ToDateTimeOffset().ToInstant(), logLine.Message);

    /// <summary>
    /// Log lines keep the order they have in the response.
    /// </summary>
    public static ModifyContainerLogSessionCommand MapModifyContainerLogSessionCommand(FetchContainerLogsResponse message, KubernetesMonitorInstallationId kubernetesMonitorInstallationId)
        => new(
            ContainerLogSessionId.FromSessionId(message.SessionId),
            kubernetesMonitorInstallationId,
            message.LogLines.Select(MapContainerLogLineResource).ToList())
        {
            MonitorError = MonitorErrorMapper.MapMonitorErrorResource(message.Error)
        };
}
