/*
 * Keeps the most recent log events in memory behind a shared Instance: each Emit enqueues, then
 * under a lock drops the oldest entry once the count passes BufferSize.
 */
using System.Collections.Concurrent;
using Serilog.Core;
using Serilog.Events;

namespace Octopus.Logging;

public class RecentInMemorySink : ILogEventSink
{
    const int BufferSize = 100;
    public static readonly RecentInMemorySink Instance = new();

    readonly ConcurrentQueue<LogEvent> entries = new();

    readonly System.Threading.Lock cleanupLock = new();

    void ILogEventSink.Emit(LogEvent logEvent)
    {
        entries.Enqueue(logEvent);

        using (cleanupLock.EnterScope())
        {
            if (entries.Count > BufferSize)
            {
                entries.TryDequeue(out _);
            }
        }
    }

    public bool IsEmpty => entries.IsEmpty;

    /// <summary>
    /// Returns the live queue; enumerating a ConcurrentQueue walks a snapshot, so concurrent emits
    /// do not break the loop.
    /// </summary>
    public IEnumerable<LogEvent> GetRecentLogs() => entries;
}
