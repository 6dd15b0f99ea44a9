/*
 * Holds the correlation id for a planned step's log context, fixed at construction.
 */
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class PlannedStepLogContextDto(CorrelationId correlationId)
{
    public CorrelationId CorrelationId { get; } = correlationId;
}
