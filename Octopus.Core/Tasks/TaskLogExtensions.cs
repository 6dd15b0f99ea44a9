using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NServiceBus.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Core.Tasks
{
    public static class TaskLogExtensions
    {
        public static Task Information(this ITaskLog taskLog, string message, CancellationToken cancellationToken = default)
        {
            taskLog.Info(message);
            return Task.CompletedTask;
        }

        /// <summary>Task logs are kept in memory, so each entry is written as it is made.</summary>
        public static Task Flush(this ITaskLog taskLog, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>Writes how long the operation took to the task log when the returned scope ends.</summary>
        public static Task<IAsyncDisposable> MeasureDuration(this ITaskLogFactory taskLogFactory, string operation, SynchronizedStorageSession? session, ITaskLog taskLog)
            => Task.FromResult<IAsyncDisposable>(new Duration(operation, taskLog));

        class Duration(string operation, ITaskLog taskLog) : IAsyncDisposable
        {
            readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public ValueTask DisposeAsync()
            {
                taskLog.Verbose($"Finished {operation} in {stopwatch.Elapsed}");
                return ValueTask.CompletedTask;
            }
        }
    }
}
