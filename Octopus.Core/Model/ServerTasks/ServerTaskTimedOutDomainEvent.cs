/*
 * Carries the server task that timed out to the handlers of this domain event.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task timed out.</summary>
    public class ServerTaskTimedOutDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
