/*
 * NServiceBus command that resumes a process execution. It carries the execution, server task and
 * space ids through the IHave interfaces, along with the resume time, tenant tags, worker pool
 * arguments and interruptions.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ResumeExecutionCommand(
    ProcessExecutionId processExecutionId,
    ServerTaskId serverTaskId,
    SpaceId spaceId,
    Instant resumeTime,
    List<TenantTag> tags,
    List<WorkerPoolDto> workerPoolArguments,
    List<ExecutionsInterruptionDto> interruptions)
    : ICommand, IHaveProcessExecutionId, IHaveServerTaskId, IHaveSpaceId
{
    public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
    public ServerTaskId ServerTaskId { get; } = serverTaskId;
    /// <summary>
    /// Unlike StartExecutionCommand, which reads SpaceId from its ExecutionDto, this command stores
    /// SpaceId directly.
    /// </summary>
    public SpaceId SpaceId { get; } = spaceId;
    public Instant ResumeTime { get; } = resumeTime;
    /// <summary>
    /// The properties are get-only, but the lists they return can still have items added or removed
    /// by any holder.
    /// </summary>
    public List<TenantTag> Tags { get; } = tags;
    public List<WorkerPoolDto> WorkerPoolArguments { get; } = workerPoolArguments;
    public List<ExecutionsInterruptionDto> Interruptions { get; } = interruptions;
}
