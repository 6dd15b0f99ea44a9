/*
 * Carries the server task that started executing to the handlers of this domain event.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task started executing.</summary>
    public class ServerTaskStartedDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
