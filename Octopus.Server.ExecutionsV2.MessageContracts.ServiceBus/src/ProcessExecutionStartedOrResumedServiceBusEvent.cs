/*
 * NServiceBus event raised when an execution starts or resumes, with WasResumed telling the two
 * cases apart. It identifies the execution by a modelling execution id and type, and scopes it by
 * space, project, owner, environment and tenant, plus the server task's correlation id. Unlike the
 * other process execution events here, it does not implement IHaveProcessExecutionId and carries
 * no ProcessExecutionId.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ProcessExecutionStartedOrResumedServiceBusEvent(
        bool wasResumed,
        ModellingExecutionId executionId,
        ExecutionType executionType,
        SpaceId spaceId,
        ProjectId projectId,
        ExecutionOwnerId executionOwnerId,
        DeploymentEnvironmentId environmentId,
        TenantId tenantId,
        CorrelationId serverTaskCorrelationId)
        : IEvent
    {
        /// <summary>
        /// False for a fresh start, true for a resume; both cases share this one event type.
        /// </summary>
        public bool WasResumed { get; } = wasResumed;
        public ModellingExecutionId ExecutionId { get; } = executionId;
        public ExecutionType ExecutionType { get; } = executionType;
        public SpaceId SpaceId { get; } = spaceId;
        public ProjectId ProjectId { get; } = projectId;
        public ExecutionOwnerId ExecutionOwnerId { get; } = executionOwnerId;
        public DeploymentEnvironmentId EnvironmentId { get; } = environmentId;
        public TenantId TenantId { get; } = tenantId;

        public CorrelationId ServerTaskCorrelationId { get; } = serverTaskCorrelationId;
    }
}
