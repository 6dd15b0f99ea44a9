using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Sagas;

namespace Octopus.Server.Sagas;

/// <summary>
/// The running tasks: the engine that executes server tasks is not rebuilt here, so the only tasks
/// that run are those whose work a saga does; such a task, while running, is a <see cref="SagaRunningTask"/>.
/// </summary>
class RunningTaskLookup(IDocumentStore<ServerTask, string> tasks, ISagaServerTaskNames sagaServerTaskNames, ITaskLogFactory taskLogFactory) : IRunningTaskLookup
{
    public IRunningTask? GetRunningTaskForSpace(string taskId)
    {
        var task = tasks.Query().FirstOrDefault(t => t.Id == taskId);
        if (task == null || !task.State.IsRunning() || !sagaServerTaskNames.GetNames().Contains(task.Name))
            return null;
        return new SagaRunningTask(task.Id, task.Name, taskLogFactory.Create(task.GetCorrelationId()));
    }
}
