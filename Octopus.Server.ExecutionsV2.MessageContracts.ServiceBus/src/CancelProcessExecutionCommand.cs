/*
 * Command to cancel one process execution, identified by its process execution id, server task id
 * and an optional space id. Its IHave interfaces and IExecutionsBroadcastMessage let code written
 * against those interfaces read these ids.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CancelProcessExecutionCommand : ICommand, IHaveProcessExecutionId, IHaveServerTaskId, IHaveSpaceId, IExecutionsBroadcastMessage
{
  public CancelProcessExecutionCommand(ProcessExecutionId processExecutionId, ServerTaskId serverTaskId, SpaceId? spaceId)
  {
    ProcessExecutionId = processExecutionId;
    ServerTaskId = serverTaskId;
    SpaceId = spaceId;
  }

  public ProcessExecutionId ProcessExecutionId { get; private set; }
  public ServerTaskId ServerTaskId { get; private set; }

  public SpaceId? SpaceId { get; private set; }
}
