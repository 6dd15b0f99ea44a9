/*
 * Minimal IRunningTask for saga work: it carries an id, a name and a task log, exposes a
 * cancellation token, and times itself with a stopwatch. Most descriptive members return fixed
 * values: no space, empty descriptions, object as the controller type and never failed.
 * FinalException ignores writes. Both Cancel overloads trigger the token, while Complete disposes
 * the token source. After Complete, calling Cancel or reading CancellationToken throws
 * ObjectDisposedException. Pause, ReattemptComplete and MarkAsFailedToComplete always throw
 * InvalidOperationException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.Sagas
{
    public class SagaRunningTask : IRunningTask
    {
        /// <summary>
        /// A single shared object that every SagaRunningTask returns from Arguments.
        /// </summary>
        static readonly object FakeArguments = new object();
        readonly CancellationTokenSource cancellationTokenSource;
        readonly Stopwatch stopwatch;

        public SagaRunningTask(string taskId, string name, ITaskLog taskLog)
        {
            cancellationTokenSource = new CancellationTokenSource();

            stopwatch = new Stopwatch();

            TaskId = taskId;
            Name = name;
            TaskLog = taskLog;
        }

        public string? TaskId { get; }
        public string Name { get; }

        [UsedImplicitly]
        public object Arguments => FakeArguments;

        public ITaskLog TaskLog { get; }
        public SpaceId? SpaceId => null;
        /// <summary>
        /// Elapsed stays zero until Start is called. Nothing stops the stopwatch, so it keeps
        /// counting after Complete.
        /// </summary>
        public TimeSpan Elapsed => stopwatch.Elapsed;
        public string Description => string.Empty;
        public string FullDescription => string.Empty;
        public Type RootTaskControllerType => typeof(object);
        public bool FailedToComplete => false;

        public Exception? FinalException
        {
            get => null;
            set { }
        }

        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        public void Cancel()
        {
            cancellationTokenSource.Cancel();
        }

        public void Cancel(string? reason)
        {
            // The reason is discarded; only the token is cancelled.
            Cancel();
        }

        public void Pause()
        {
            throw new InvalidOperationException();
        }

        public bool IsPaused()
        {
            return false;
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void Complete()
        {
            cancellationTokenSource.Dispose();
        }

        public void ReattemptComplete()
        {
            throw new InvalidOperationException();
        }

        public void MarkAsFailedToComplete()
        {
            throw new InvalidOperationException();
        }
    }
}
