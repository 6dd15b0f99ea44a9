/*
 * Command that delivers a batch of log lines for a container log session, tagged with the
 * Kubernetes monitor installation that sent them and carrying an optional monitor error. Its
 * response type has no members.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Observability;

namespace Octopus.Observability.MessageContracts.Features.ContainerLogs;

[MessageContract]
public class ModifyContainerLogSessionCommand(
    ContainerLogSessionId sessionId,
    KubernetesMonitorInstallationId monitorInstallationId,
    ICollection<ContainerLogLineResource> logLines) : ICommand<ModifyContainerLogSessionCommand, ModifyContainerLogSessionResponse>
{
    /// <summary>
    /// Passes null! for all three parameters, so SessionId, MonitorInstallationId and LogLines stay
    /// null until they are set.
    /// </summary>
    protected ModifyContainerLogSessionCommand() : this(
        null!,
        null!,
        null!)
    {
    }

    [Required]
    public ContainerLogSessionId SessionId { get; private set; } = sessionId;

    [Required]
    public KubernetesMonitorInstallationId MonitorInstallationId { get; private set; } = monitorInstallationId;

    [Required]
    public ICollection<ContainerLogLineResource> LogLines { get; private set; } = logLines;

    /// <summary>
    /// The only property with a public setter; fill it through an initializer.
    /// </summary>
    [Optional]
    public MonitorErrorResource? MonitorError { get; set; }
}

[MessageContract]
public class ModifyContainerLogSessionResponse
{
}
