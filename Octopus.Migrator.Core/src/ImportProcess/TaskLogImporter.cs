/*
 * Copies task log lines from the backup into files under the server's task log directory, and
 * skips the work entirely when the import will be rolled back. The splitter rewrites each raw line
 * to carry the destination task id, and the converter turns it into the new log format. Lines are
 * then grouped by target file name, and each group is written through its own TaskLogFileWriter.
 * Counts of created and skipped files and lines build up in context.Result, which the periodic
 * progress report reads back. Controlled failures are logged and recorded as errors, and anything
 * else is logged and rethrown.
 */
using System;
#nullable enable
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Octopus.Core.Configuration;
using Octopus.Core.Model.Configuration;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess.TaskLogs;
using Octopus.Migrator.Core.Pipeline;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess;

class TaskLogImporter
{
    readonly IOctopusPaths octopusPaths;
    readonly ISystemLog systemLog;
    /// <summary>
    /// Sets the progress report period. With 20, the first report can fire only after more than
    /// 20000 ms have elapsed, the next after more than 40000 ms, and so on.
    /// </summary>
    const int SqlMaximumActivityIntervalSeconds  = 20;

    public TaskLogImporter(IOctopusPaths octopusPaths, ISystemLog systemLog)
    {
        this.octopusPaths = octopusPaths;
        this.systemLog = systemLog;
    }


    public void Import(ImportContext context)
    {
        try
        {
            if (context.ImportCommitBehavior == ImportCommitBehavior.Rollback)
            {
                // no point doing this when we're not going to commit the transaction
                return;
            }

            var logsDirectory = Path.GetFullPath(octopusPaths.TaskLogDirectory);

            var elapsed = Stopwatch.StartNew();

            var cancellation = new CancellationTokenSource();

            var splitter = new TaskLogFileSplitter(context);
            var converter = new TaskLogFormatConverter(context, systemLog);

            const long ReportPeriodMilliseconds = SqlMaximumActivityIntervalSeconds * 1000L;
            var nextReportMilliseconds = ReportPeriodMilliseconds;

            // Reads the same result tree that the writers increment, so the totals cover every
            // segment finished so far across all parallel consumers.
            void ReportProgress()
            {
                // Don't touch tables with critical timestamps (e.g. DeploymentProcess) or in explicit transactions.
                context.Transaction.LoadRequired<PathConfiguration>(PathConfigurationStore.SingletonId);

                var filesTotal = context.Result.CountOf(ReplaceStatus.Created, "TaskLog file");
                var linesTotal = context.Result.CountOf(ReplaceStatus.Created, "TaskLog line");

                systemLog.InfoFormat("  Progress: {0} files {1} lines", filesTotal, linesTotal);
            }

            context.Backup.GetTaskLogLines().Start(4, cancellation.Token)
                .Then(x => converter.Process(splitter.Split(x)), bufferSize: 1)
                .SegmentParallel(x => x!.FileName, outerBufferSize: 10, innerBufferSize: 200)
                .Then(p =>
                {
                    var totalLines = 0;
                    // Each segment gets a fresh writer, so its open stream and its set of written
                    // files belong to that one consumer. Disposing it flushes and closes the last
                    // file before the line total is returned.
                    using (var writer = new TaskLogFileWriter(logsDirectory, new OctopusPhysicalFileSystem(), context.Result))
                    {
                        foreach (var entry in p)
                        {
                            totalLines++;
                            writer.Write(entry);
                        }
                    }

                    var elapsedMilliseconds = elapsed.ElapsedMilliseconds;
                    // Several consumers can pass this check together. The compare-exchange lets
                    // only the one that still sees the deadline it read move it on by one period,
                    // so reports are not doubled.
                    var deadline = Interlocked.Read(ref nextReportMilliseconds);
                    if (elapsedMilliseconds > deadline)
                    {
                        if (Interlocked.CompareExchange(ref nextReportMilliseconds, deadline + ReportPeriodMilliseconds, deadline) == deadline)
                        {
                            ReportProgress();
                        }
                    }
                    // Sum adds up the per-segment line totals, and its result is not kept.
                    return totalLines;
                }, bufferSize: 1)
                .Sum();
        }
        catch (ControlledFailureException ex)
        {
            // Controlled failures, such as a line with no file name or a path outside the log
            // directory, are not rethrown. The exception message becomes the error key in the
            // result.
            systemLog.ErrorFormat("  Error importing task log: {0}", ex.Message);
            context.Result.Increment(ReplaceStatus.Error, ex.Message);
        }
        catch (Exception ex)
        {
            systemLog.ErrorFormat(ex, "  An unexpected error occurred when importing task logs: {0}", ex.Message);
            throw;
        }
    }
}
