/*
 * NServiceBus command that starts a process execution. It bundles the task details, the execution,
 * its process and environment, the connectivity policy, the tenant data, manifest variables,
 * worker pool arguments, interruptions and trace ids. All values come from the primary constructor
 * and are exposed through get-only properties. The exception is SpaceId, which the IHaveSpaceId
 * interface requires and which is derived from ExecutionDto rather than stored.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class StartExecutionCommand(
    ProcessExecutionId processExecutionId,
    ServerTaskId serverTaskId,
    string serverTaskDescription,
    CorrelationId serverTaskCorrelationId,
    Instant startTime,
    IReadOnlyCollection<TenantTag> tags,
    ExecutionDto executionDto,
    ExecutionProcessDto executionProcessDto,
    ExecutionEnvironmentDto executionEnvironmentDto,
    DeploymentConnectivityPolicyDto deploymentConnectivityPolicyDto,
    TenantTags tenantTags,
    string tenantName,
    VariableCollection manifestVariables,
    IReadOnlyCollection<WorkerPoolDto> workerPoolArguments,
    string activityTraceId,
    string activitySpanId,
    List<ExecutionsInterruptionDto> interruptions,
    string spaceName,
    string projectName)
    : ICommand, IHaveProcessExecutionId, IHaveServerTaskId, IHaveSpaceId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public ServerTaskId ServerTaskId { get; } = serverTaskId;

    /// <summary>
    /// SpaceId is read from ExecutionDto each time it is accessed, so it cannot drift from the
    /// execution's space. If ExecutionDto is null, reading SpaceId throws a NullReferenceException.
    /// </summary>
    public SpaceId SpaceId => ExecutionDto.SpaceId;

    public string ServerTaskDescription { get; } = serverTaskDescription;
    public Instant StartTime { get; } = startTime;
    public CorrelationId ServerTaskCorrelationId { get; } = serverTaskCorrelationId;
    /// <summary>
    /// Tags and TenantTags are separate constructor arguments with different types; nothing here
    /// derives one from the other.
    /// </summary>
    public IReadOnlyCollection<TenantTag> Tags { get; } = tags;
    public ExecutionDto ExecutionDto { get; } = executionDto;
    public ExecutionProcessDto ExecutionProcessDto { get; } = executionProcessDto;
    public ExecutionEnvironmentDto ExecutionEnvironmentDto { get; } = executionEnvironmentDto;
    public DeploymentConnectivityPolicyDto DeploymentConnectivityPolicyDto { get; } = deploymentConnectivityPolicyDto;
    public TenantTags TenantTags { get; } = tenantTags;
    public string TenantName { get; } = tenantName;
    public VariableCollection ManifestVariables { get; } = manifestVariables;
    public IReadOnlyCollection<WorkerPoolDto> WorkerPoolArguments { get; } = workerPoolArguments;
    /// <summary>
    /// The activity trace and span ids are carried as plain strings and are not checked here.
    /// </summary>
    public string ActivityTraceId { get; } = activityTraceId;
    public string ActivitySpanId { get; } = activitySpanId;
    /// <summary>
    /// The property is get-only, but the returned List is mutable, so any holder can add or remove
    /// interruptions.
    /// </summary>
    public List<ExecutionsInterruptionDto> Interruptions { get; } = interruptions;
    public string SpaceName { get; } = spaceName;
    public string ProjectName { get; } = projectName;
}
