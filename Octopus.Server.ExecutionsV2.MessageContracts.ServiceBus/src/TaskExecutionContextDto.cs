/*
 * Immutable bundle of the IDs that locate a task execution (execution, server task, project,
 * space, environment, action, tenant and target machine), plus its execution type and its
 * sensitive values. Events such as ServiceMessagesNotificationsFoundEvent carry it, so a handler
 * gets the whole context in one object.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class TaskExecutionContextDto(
    ModellingExecutionId executionId,
    ExecutionType executionType,
    ServerTaskId serverTaskId,
    ProjectId projectId,
    SpaceId spaceId,
    DeploymentEnvironmentId environmentId,
    DeploymentActionId actionId,
    TenantId tenantId,
    MachineId targetId,
    SensitiveStringArray sensitiveValues)
{
    public ModellingExecutionId ExecutionId { get; } = executionId;
    public ExecutionType ExecutionType { get; } = executionType;
    public ServerTaskId ServerTaskId { get; } = serverTaskId;
    public ProjectId ProjectId { get; } = projectId;
    public SpaceId SpaceId { get; } = spaceId;
    public DeploymentEnvironmentId EnvironmentId { get; } = environmentId;
    public DeploymentActionId ActionId { get; } = actionId;
    public TenantId TenantId { get; } = tenantId;
    public MachineId TargetId { get; } = targetId;
    /// <summary>
    /// Like every other value here, it is passed through unchanged from the constructor. The class
    /// adds no checks, so null arguments are stored as given.
    /// </summary>
    public SensitiveStringArray SensitiveValues { get; } = sensitiveValues;
}
