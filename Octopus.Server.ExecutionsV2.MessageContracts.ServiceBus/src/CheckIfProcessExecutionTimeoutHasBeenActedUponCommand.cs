/*
 * Command to check whether a process execution's timeout has been acted upon. It repeats every
 * field of CheckIfProcessExecutionHasTimedOutCommand and adds a LastModified Instant and two
 * NodaTime Durations.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CheckIfProcessExecutionTimeoutHasBeenActedUponCommand : ICommand, IHaveProcessExecutionId
{
  public CheckIfProcessExecutionTimeoutHasBeenActedUponCommand(
    ProcessExecutionId processExecutionId,
    ServerTaskId serverTaskId,
    Instant createdAt,
    CorrelationId serverTaskCorrelationId,
    ModellingExecutionId modellingExecutionId,
    ExecutionType executionType,
    ProjectId projectId,
    Instant lastModified,
    Duration timeoutDuration,
    Duration overdueDuration
  )
  {
    ProcessExecutionId = processExecutionId;
    ServerTaskId = serverTaskId;
    CreatedAt = createdAt;
    ServerTaskCorrelationId = serverTaskCorrelationId;
    ModellingExecutionId = modellingExecutionId;
    ExecutionType = executionType;
    ProjectId = projectId;
    LastModified = lastModified;
    TimeoutDuration = timeoutDuration;
    OverdueDuration = overdueDuration;
  }

  public ProcessExecutionId ProcessExecutionId { get; }
  public ServerTaskId ServerTaskId { get; }

  public Instant CreatedAt { get; }

  public CorrelationId ServerTaskCorrelationId { get; }

  public ModellingExecutionId ModellingExecutionId { get; }
  public ExecutionType ExecutionType { get; }
  public ProjectId ProjectId { get; }
  public Instant LastModified { get; }
  /// <summary>
  /// A Duration is a fixed elapsed length, and adding one to an Instant yields another Instant. For
  /// example, a LastModified of 12:00 UTC plus a 30-minute TimeoutDuration gives 12:30 UTC. Neither
  /// Duration is checked here for sign or order.
  /// </summary>
  public Duration TimeoutDuration { get; }
  public Duration OverdueDuration { get; }
}
