/*
 * Records the outcome and message of an Argo CD sync interruption, always passing null to the base
 * record as the responsible user.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public record ExecutionsArgoCDApplicationSyncInterruptionDto(

    ExecutionsInterruptionId Id,
    DateTimeOffset? Completed,
    ExecutionVerifyArgoCDApplicationHealthyOutcome Outcome,
    string Message) : ExecutionsInterruptionDto(Id, Completed, null);
