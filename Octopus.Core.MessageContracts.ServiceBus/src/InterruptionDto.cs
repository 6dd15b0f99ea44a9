/*
 * Abstract base record for the fields interruption records share; Completed is nullable.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public abstract record InterruptionDto(InterruptionId Id, DateTimeOffset? Completed, UserDto ResponsibleUser);
}
