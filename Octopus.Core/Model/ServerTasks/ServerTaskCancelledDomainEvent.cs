/*
 * ServerTask.Cancel raises this when a task is cancelled at once, carrying that task.
 */
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>A server task was cancelled.</summary>
    public class ServerTaskCancelledDomainEvent(ServerTask serverTask) : DomainEvent
    {
        public ServerTask ServerTask { get; } = serverTask;
    }
}
