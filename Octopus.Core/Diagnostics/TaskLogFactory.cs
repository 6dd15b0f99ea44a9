/*
 * Keeps every task log in one concurrent dictionary keyed by correlation id. Create returns the
 * existing log for an id, or adds an empty one. CreateBlock and Finish go through Create, so they
 * also work on a parent that was never created. A block's id is its parent's id, a slash and the
 * parent's next counter value, so blocks nest: the first block of "T" is "T/1", and its first
 * block is "T/1/1".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Core.Diagnostics;

/// <summary>
/// Keeps the task logs in memory: each log, named by its correlation id, holds its entries, its
/// blocks (named "parent/1", "parent/2", …) and whether it is finished.
/// </summary>
public class TaskLogFactory : ITaskLogFactory
{
    readonly ConcurrentDictionary<string, TaskLog> logs = new();

    public ITaskLog Create(CorrelationId correlationId) => logs.GetOrAdd(correlationId.Value, id => new TaskLog(id, null));

    /// <summary>
    /// Unlike Create, this never adds a log: an unknown id throws.
    /// </summary>
    public ITaskLog Get(CorrelationId correlationId)
        => logs.TryGetValue(correlationId.Value, out var log) ? log : throw new KeyNotFoundException($"No task log has the correlation id '{correlationId}'.");

    public ITaskLog CreateBlock(ITaskLog parent, string name)
    {
        var parentLog = (TaskLog)Create(parent.CorrelationId.ToCorrelationId());
        var block = new TaskLog($"{parentLog.CorrelationId}/{parentLog.NextBlockNumber()}", name);
        // Stored under its own id, so Get and LogAndBlocks find it like any other log.
        logs[block.CorrelationId] = block;
        return block;
    }

    /// <summary>
    /// Finishing an id that was never created adds it as an empty log that is already finished.
    /// </summary>
    public void Finish(ITaskLog taskLog) => ((TaskLog)Create(taskLog.CorrelationId.ToCorrelationId())).IsFinished = true;

    /// <summary>The log and the logs of its blocks, in the order they were opened.</summary>
    public IReadOnlyList<TaskLog> LogAndBlocks(CorrelationId correlationId)
        => logs.Values.Where(l => l.CorrelationId == correlationId.Value || l.CorrelationId.StartsWith(correlationId.Value + "/", StringComparison.Ordinal))
            .OrderBy(l => l.CorrelationId, StringComparer.Ordinal).ToList();

    public class TaskLog(string correlationId, string? name) : ITaskLog
    {
        readonly ConcurrentQueue<(LogCategory Category, string Message, Exception? Error)> entries = new();
        int blocks;

        public string CorrelationId { get; } = correlationId;
        public string? Name { get; } = name;
        public bool IsFinished { get; set; }
        /// <summary>
        /// A snapshot copy, so callers can enumerate it while writes continue.
        /// </summary>
        public IReadOnlyList<(LogCategory Category, string Message, Exception? Error)> Entries => entries.ToList();

        public void Write(LogCategory category, Exception? error, string messageText) => entries.Enqueue((category, messageText, error));

        /// <summary>
        /// Interlocked, so concurrent CreateBlock calls on one parent get distinct numbers; the
        /// first is 1.
        /// </summary>
        internal int NextBlockNumber() => System.Threading.Interlocked.Increment(ref blocks);
    }
}
