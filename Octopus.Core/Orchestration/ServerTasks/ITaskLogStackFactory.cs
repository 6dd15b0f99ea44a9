using System;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Core.Orchestration.ServerTasks;

/// <summary>The task logs that the work of a running server task writes to, innermost on top.</summary>
public interface ITaskLogStackFactory
{
    ITaskLog PeekTaskLog();
    IDisposable Push(ITaskLog taskLog);
}
