using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Core.Tasks
{
    /// <summary>
    /// A gate a server task must pass before it runs. Initialise is called once when the task is
    /// picked up; Check is then called until it answers run or fail.
    /// </summary>
    public interface ITaskPrecondition
    {
        string PreconditionName { get; }
        Task Initialise(ServerTask task, CancellationToken cancellationToken);
        Task<TaskPreconditionCheckResult> Check(ServerTask task, CancellationToken cancellationToken);
    }
}
