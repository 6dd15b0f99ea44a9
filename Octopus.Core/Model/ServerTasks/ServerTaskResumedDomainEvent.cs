/*
 * Carries the server task that resumed executing to the handlers of this domain event.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task resumed executing.</summary>
    public class ServerTaskResumedDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
