namespace Octopus.Core.Tasks;

/// <summary>The server task whose body the task runner is running.</summary>
public class TaskContext(string taskId) : ITaskContext
{
    public string TaskId { get; } = taskId;
}
