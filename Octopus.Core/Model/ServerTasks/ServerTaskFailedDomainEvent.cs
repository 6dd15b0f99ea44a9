/*
 * Carries the server task that failed to the handlers of this domain event.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task failed.</summary>
    public class ServerTaskFailedDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
