/*
 * Builds a command that updates a resource's events session from the monitor's fetch-events
 * response. Every event is mapped into a KubernetesEventResource, and the response's error is
 * mapped into MonitorError.
 */
using System.Linq;
using NodaTime.Extensions;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Server.MessageContracts.Features.Observability;

namespace Octopus.Observability.Mappers;

public static class EventsMapper
{
    /// <summary>
    /// Both observed times go through DateTimeOffset to a NodaTime Instant. The remaining fields
    /// are copied across in order, and the manifest is passed as its Value.
    /// </summary>
    public static KubernetesEventResource MapEventResource(Event eventMessage)
        => new(
            eventMessage.FirstObservedTime.ToDateTimeOffset().ToInstant(),
            eventMessage.LastObservedTime.ToDateTimeOffset().ToInstant(),
            eventMessage.Count,
            eventMessage.Action,
            eventMessage.Reason,
            eventMessage.Note,
            eventMessage.ReportingController,
            eventMessage.ReportingInstance,
            eventMessage.Type,
            eventMessage.Manifest.Value);

    /// <summary>
    /// The session id is wrapped through FromSessionId, and events keep their response order.
    /// </summary>
    public static ModifyResourceEventsSessionCommand MapModifyResourceEventsSessionCommand(FetchEventsResponse message, KubernetesMonitorInstallationId kubernetesMonitorInstallationId)
        => new(
            ResourceEventsSessionId.FromSessionId(message.SessionId),
            kubernetesMonitorInstallationId,
            message.Events.Select(MapEventResource).ToList())
        {
            MonitorError = MonitorErrorMapper.MapMonitorErrorResource(message.Error)
        };
}
