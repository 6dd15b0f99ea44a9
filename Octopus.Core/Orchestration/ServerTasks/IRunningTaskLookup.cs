using Octopus.Core.Tasks;

namespace Octopus.Core.Orchestration.ServerTasks
{
    /// <summary>Finds the running task with the given id, if this node runs it.</summary>
    public interface IRunningTaskLookup
    {
        IRunningTask? GetRunningTaskForSpace(string taskId);
    }
}
