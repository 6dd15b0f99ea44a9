using System;
using System.Diagnostics;
using Serilog;

namespace Octopus.Core.Infrastructure.Logging;

public static class TimedOperationExtensions
{
    /// <summary>Logs (verbose) how long the operation took once completed, or that it was abandoned when disposed before.</summary>
    public static TimedOperation BeginTimedOperation(this ILogger logger, string operation) => new(logger, operation);

    public sealed class TimedOperation(ILogger logger, string operation) : IDisposable
    {
        readonly Stopwatch stopwatch = Stopwatch.StartNew();
        bool completed;

        /// <summary>The level is verbose here, whatever is asked.</summary>
        public TimedOperation WithLogEventLevel() => this;

        public void Complete()
        {
            completed = true;
            logger.Verbose("{Operation} took {ElapsedMilliseconds} ms", operation, stopwatch.ElapsedMilliseconds);
        }

        public void Dispose()
        {
            if (!completed)
                logger.Verbose("{Operation} was abandoned after {ElapsedMilliseconds} ms", operation, stopwatch.ElapsedMilliseconds);
        }
    }
}
