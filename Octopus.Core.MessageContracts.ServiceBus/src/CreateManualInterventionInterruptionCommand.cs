/*
 * Requests, as an NServiceBus command, a manual intervention interruption for one action of a
 * server task, together with the project, environment and tenant the action belongs to. Every
 * value is passed to the constructor and exposed through get-only properties, so none of them can
 * be reassigned afterwards. InterruptionVariablesDto supplies the responsible teams, the flag that
 * blocks concurrent deployments, and the instructions text. ExternalInterruptionId is the same
 * kind of key carried back by the manual intervention creation succeeded and failed events.
 */
using NServiceBus;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class CreateManualInterventionInterruptionCommand : ICommand, IHaveServerTaskId, IHaveSpaceId
    {
        public CreateManualInterventionInterruptionCommand(
            ServerTaskId serverTaskId,
            SpaceId spaceId,
            CorrelationId taskLogCorrelationId,
            string actionId,
            string actionName,
            ProjectId projectId,
            DeploymentEnvironmentId deploymentEnvironmentId,
            TenantId tenantId,
            string executionId,
            InterruptionVariablesDto interruptionVariablesDto,
            ExternalInterruptionId externalInterruptionId
        )
        {
            ServerTaskId = serverTaskId;
            SpaceId = spaceId;
            TaskLogCorrelationId = taskLogCorrelationId;
            ActionId = actionId;
            ActionName = actionName;
            ProjectId = projectId;
            DeploymentEnvironmentId = deploymentEnvironmentId;
            TenantId = tenantId;
            ExecutionId = executionId;
            // Held by reference, and its team list is a mutable List, so later changes to that
            // list show through this command.
            InterruptionVariablesDto = interruptionVariablesDto;
            ExternalInterruptionId = externalInterruptionId;
        }

        public ServerTaskId ServerTaskId { get; }
        public SpaceId SpaceId { get; }
        public CorrelationId TaskLogCorrelationId { get; }
        public string ActionId { get; }
        public string ActionName { get; }
        public ProjectId ProjectId { get; }
        public DeploymentEnvironmentId DeploymentEnvironmentId { get; }
        public TenantId TenantId { get; }
        public string ExecutionId { get; }
        public InterruptionVariablesDto InterruptionVariablesDto { get; }
        public ExternalInterruptionId ExternalInterruptionId { get; }
    }
}
