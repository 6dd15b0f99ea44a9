/*
 * Carries a manual intervention's outcome: the base interruption fields, plus whether to proceed
 * and the responder's notes.
 */
using System;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record ManualInterventionInterruptionDto(InterruptionId Id, DateTimeOffset? Completed, UserDto ResponsibleUser, bool? CanProceed, string Notes)
        : InterruptionDto(Id, Completed, ResponsibleUser);
}
