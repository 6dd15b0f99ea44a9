using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Core.Orchestration.ServerTasks;

/// <summary>One a lifetime scope: the runner of a server task pushes the task's log for the task's work.</summary>
public class TaskLogStackFactory : ITaskLogStackFactory
{
    readonly Stack<ITaskLog> logs = new();

    public ITaskLog PeekTaskLog()
        => logs.TryPeek(out var taskLog) ? taskLog : throw new InvalidOperationException("No server task is running in this scope.");

    public IDisposable Push(ITaskLog taskLog)
    {
        logs.Push(taskLog);
        return new Popper(logs);
    }

    sealed class Popper(Stack<ITaskLog> logs) : IDisposable
    {
        public void Dispose() => logs.Pop();
    }
}
