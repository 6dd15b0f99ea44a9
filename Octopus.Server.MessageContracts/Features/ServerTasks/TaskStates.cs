using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.ServerTasks;

/// <summary>Sets of task states.</summary>
public static class TaskStates
{
    /// <summary>The states in which a task has finished.</summary>
    public static readonly IReadOnlyCollection<TaskState> Completed = [TaskState.Success, TaskState.Cancelled];
}
