/*
 * Manual intervention interruption record. CanProceed is a nullable bool, so null stays distinct
 * from false, and the responsible user is passed to the base.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public record ExecutionsManualInterventionInterruptionDto(

    ExecutionsInterruptionId Id,
    DateTimeOffset? Completed,
    ExecutionsUserDto? ResponsibleUser,
    bool? CanProceed,
    string Notes) : ExecutionsInterruptionDto(Id, Completed, ResponsibleUser);
