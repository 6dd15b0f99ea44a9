using System.Collections.Generic;
using System.Threading;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>
    /// Adds status messages to a task, such as the state of the approval it waits on.
    /// </summary>
    public interface IContributeServerTaskStatusMessages
    {
        IAsyncEnumerable<ServerTaskStatusMessage?> ContributeTaskStatusMessages(ServerTask task, CancellationToken cancellationToken);
    }
}
