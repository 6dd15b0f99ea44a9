/*
 * Command asking that the task found by its correlation id move to the given TaskState.
 */
using NServiceBus;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record UpdateTaskStateCommand(CorrelationId CorrelationId, TaskState NewState) : ICommand;
}
