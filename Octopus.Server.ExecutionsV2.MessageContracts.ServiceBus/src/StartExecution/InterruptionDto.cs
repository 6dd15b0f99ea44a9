/*
 * Abstract interruption record: an id, optional completion time and optional responsible user.
 */
using System;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution
{
    public abstract record InterruptionDto(
        string Id,
        DateTimeOffset? Completed,
        UserDto? ResponsibleUser);
}
