/*
 * Immutable bus event: the constructor stores the deployment id, the kind of change and the
 * task-log correlation id in get-only properties, so none of them can change after construction.
 */
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>Published on the bus when a deployment changes state.</summary>
public class DeploymentEvent : IEvent
{
    public DeploymentEvent(DeploymentId deploymentId, DeploymentEventType eventType, CorrelationId taskLogCorrelationId)
    {
        DeploymentId = deploymentId;
        EventType = eventType;
        TaskLogCorrelationId = taskLogCorrelationId;
    }

    public DeploymentId DeploymentId { get; }
    public DeploymentEventType EventType { get; }
    public CorrelationId TaskLogCorrelationId { get; }
}
