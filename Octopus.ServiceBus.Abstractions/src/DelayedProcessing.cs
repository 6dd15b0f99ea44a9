/*
 * Builds the two delayed-processing headers: the due time and a fresh unique id.
 */
using System.Collections.Generic;

namespace Octopus.ServiceBus.Abstractions;

public static class DelayedProcessing
{
    public static Dictionary<string, string> CreateDelayedProcessingMessageHeaders(DateTime utcNow, TimeSpan delay)
    {
        // For example, 10:00:00Z plus 5 minutes gives 10:05:00Z, written in round-trip "O" format.
        // A sum outside the DateTime range throws.
        var processAtOrAfter = utcNow.Add(delay);

        return new Dictionary<string, string>
               {
                   { DelayedProcessingHeaders.ProcessAtOrAfter, processAtOrAfter.ToString("O") },
                   { DelayedProcessingHeaders.DelayedMessageId, Guid.NewGuid().ToString() }
               };
    }
}
