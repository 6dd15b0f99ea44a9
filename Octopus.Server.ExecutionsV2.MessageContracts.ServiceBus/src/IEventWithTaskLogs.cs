/*
 * Exposes task log entries on events; the list is nullable, so readers must handle null.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IEventWithTaskLogs
    {
        List<LogEventDto>? TaskLogs { get; }
    }
}
