/*
 * Guidance interruption record that passes Id, Completed and ResponsibleUser to InterruptionDto
 * and adds ExternalId and the outcome.
 */
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record GuidanceInterruptionDto(
        InterruptionId Id,
        ExternalInterruptionId ExternalId,
        DateTimeOffset? Completed,
        UserDto ResponsibleUser,
        GuidanceOutcome Outcome
        ) : InterruptionDto(Id, Completed, ResponsibleUser);
}
