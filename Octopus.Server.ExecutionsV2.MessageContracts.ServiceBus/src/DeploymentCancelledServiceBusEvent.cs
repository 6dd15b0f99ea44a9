/*
 * NServiceBus event published to subscribers when a deployment is cancelled, linking the server
 * task, the deployment, the task's correlation id, the time of creation and the process execution.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using NodaTime;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class DeploymentCancelledServiceBusEvent : IEvent, IHaveProcessExecutionId
    {
        public DeploymentCancelledServiceBusEvent(
            ServerTaskId serverTaskId,
            DeploymentId deploymentId,
            CorrelationId serverTaskCorrelationId,
            Instant createdAt,
            ProcessExecutionId processExecutionId)
        {
            // Each argument is assigned unchanged; nothing checks for nulls or that the task and
            // deployment belong together.
            ServerTaskId = serverTaskId;
            DeploymentId = deploymentId;
            ServerTaskCorrelationId = serverTaskCorrelationId;
            // A NodaTime Instant is a point on the global timeline with no time zone or offset, so
            // receivers in any zone read the same moment.
            CreatedAt = createdAt;
            ProcessExecutionId = processExecutionId;
        }

        public ServerTaskId ServerTaskId { get; }

        public DeploymentId DeploymentId { get; }

        public CorrelationId ServerTaskCorrelationId { get; }

        public Instant CreatedAt { get; }

        public ProcessExecutionId ProcessExecutionId { get; }
    }
}
