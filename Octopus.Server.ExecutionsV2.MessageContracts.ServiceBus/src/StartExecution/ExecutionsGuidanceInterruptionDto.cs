/*
 * Guidance interruption record that adds an external interruption id and an optional outcome. Its
 * responsible user is forwarded to the base record.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public record ExecutionsGuidanceInterruptionDto(

    ExecutionsInterruptionId Id,
    ExternalInterruptionId ExternalId,
    DateTimeOffset? Completed,
    ExecutionsUserDto? ResponsibleUser,
    ExecutionsGuidanceOutcome? Outcome) : ExecutionsInterruptionDto(Id, Completed, ResponsibleUser);
