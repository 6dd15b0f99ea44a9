/*
 * Pairs a step's slug with the correlation ID of its log context; both are stored unchecked and
 * exposed read-only.
 */
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;

public class StepLogContextDto
{
    public StepLogContextDto(string slug, CorrelationId correlationId)
    {
        Slug = slug;
        CorrelationId = correlationId;
    }

    public string Slug { get; }
    public CorrelationId CorrelationId { get; }
}
