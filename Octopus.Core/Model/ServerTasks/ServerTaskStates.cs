using System.Collections.Generic;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>Sets of server task states.</summary>
    public static class ServerTaskStates
    {
        /// <summary>The states in which a server task has finished.</summary>
        public static readonly IReadOnlyCollection<ServerTaskState> Completed =
            [ServerTaskState.Failed, ServerTaskState.Canceled, ServerTaskState.TimedOut, ServerTaskState.Success];
    }
}
