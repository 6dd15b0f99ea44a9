/*
 * Declares what the node can ask of a server task it is running: its id, name, arguments, log,
 * space, elapsed time and descriptions, its cancellation token, and the calls that start, pause,
 * cancel, complete or mark it failed.
 */
using System;
using System.Threading;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Tasks
{
    /// <summary>A server task that this node is running.</summary>
    public interface IRunningTask
    {
        string? TaskId { get; }
        string Name { get; }
        object Arguments { get; }
        ITaskLog TaskLog { get; }
        SpaceId? SpaceId { get; }
        TimeSpan Elapsed { get; }
        string Description { get; }
        string FullDescription { get; }
        Type RootTaskControllerType { get; }
        bool FailedToComplete { get; }
        /// <summary>
        /// The only property with a setter, so whoever holds the task can record the exception that
        /// ended it.
        /// </summary>
        Exception? FinalException { get; set; }
        CancellationToken CancellationToken { get; }
        void Cancel();
        void Cancel(string? reason);
        void Pause();
        bool IsPaused();
        void Start();
        void Complete();
        void ReattemptComplete();
        void MarkAsFailedToComplete();
    }
}
