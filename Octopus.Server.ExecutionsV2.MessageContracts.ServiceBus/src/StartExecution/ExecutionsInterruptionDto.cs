/*
 * Abstract base record holding the id, the optional completion time and the optional responsible
 * user that the interruption records share.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public abstract record ExecutionsInterruptionDto(

    ExecutionsInterruptionId Id,
    DateTimeOffset? Completed,
    ExecutionsUserDto? ResponsibleUser);
