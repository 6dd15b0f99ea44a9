/*
 * Command that delivers a batch of Kubernetes events for a resource events session, tagged with
 * the sending monitor installation and carrying an optional monitor error. Its response type has
 * no members.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Observability;

namespace Octopus.Observability.MessageContracts.Features.Events;

[MessageContract]
public class ModifyResourceEventsSessionCommand(
    ResourceEventsSessionId sessionId,
    KubernetesMonitorInstallationId monitorInstallationId,
    ICollection<KubernetesEventResource> events) : ICommand<ModifyResourceEventsSessionCommand, ModifyResourceEventsSessionResponse>
{
    /// <summary>
    /// Passes null! for all three parameters, leaving SessionId, MonitorInstallationId and Events
    /// null until they are set.
    /// </summary>
    protected ModifyResourceEventsSessionCommand() : this(
        null!,
        null!,
        null!)
    {
    }

    [Required]
    public ResourceEventsSessionId SessionId { get; private set; } = sessionId;

    [Required]
    public KubernetesMonitorInstallationId MonitorInstallationId { get; private set; } = monitorInstallationId;

    [Required]
    public ICollection<KubernetesEventResource> Events { get; private set; } = events;

    /// <summary>
    /// The only property not fixed by the constructor; set it through an initializer.
    /// </summary>
    [Optional]
    public MonitorErrorResource? MonitorError { get; set; }
}

[MessageContract]
public class ModifyResourceEventsSessionResponse
{
}
