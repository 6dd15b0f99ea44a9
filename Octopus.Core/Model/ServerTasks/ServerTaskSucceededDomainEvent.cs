/*
 * ServerTask.Complete raises this when it sets a task to Success, carrying that task.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task finished successfully.</summary>
    public class ServerTaskSucceededDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
