/*
 * Manual intervention interruption: the base interruption fields plus an optional proceed decision
 * and optional notes.
 */
using System;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution
{
    public record ManualInterventionInterruptionDto(
        string Id,
        DateTimeOffset? Completed,
        UserDto? ResponsibleUser,
        bool? CanProceed,
        string? Notes) : InterruptionDto(Id, Completed, ResponsibleUser);
}
