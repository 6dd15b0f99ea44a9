/*
 * Command to check whether a process execution has timed out; it exposes its process execution id
 * through IHaveProcessExecutionId. Besides that id, it records the server task, the server task
 * correlation id, the modelling execution with its type and project, and CreatedAt. CreatedAt is a
 * NodaTime Instant, a point on the global timeline with no time zone, so elapsed time can be
 * measured against another Instant without any zone conversion.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CheckIfProcessExecutionHasTimedOutCommand : ICommand, IHaveProcessExecutionId
{
  public CheckIfProcessExecutionHasTimedOutCommand(
    ProcessExecutionId processExecutionId,
    ServerTaskId serverTaskId,
    Instant createdAt,
    CorrelationId serverTaskCorrelationId,
    ModellingExecutionId modellingExecutionId,
    ExecutionType executionType,
    ProjectId projectId
  )
  {
    ProcessExecutionId = processExecutionId;
    ServerTaskId = serverTaskId;
    CreatedAt = createdAt;
    ServerTaskCorrelationId = serverTaskCorrelationId;
    ModellingExecutionId = modellingExecutionId;
    ExecutionType = executionType;
    ProjectId = projectId;
  }

  public ProcessExecutionId ProcessExecutionId { get; }
  public ServerTaskId ServerTaskId { get; }

  public Instant CreatedAt { get; }

  public CorrelationId ServerTaskCorrelationId { get; }

  public ModellingExecutionId ModellingExecutionId { get; }
  public ExecutionType ExecutionType { get; }
  public ProjectId ProjectId { get; }
}
