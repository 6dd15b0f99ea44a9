/*
 * Gives an AI agent a task-log tool with several ways to cut a large raw log down to useful lines,
 * plus a lookup of a task's child tasks. Invoke fetches the whole log through the mediator, splits
 * it into lines and dispatches on the retrieval mode. The summary, search and log-level strategies
 * collect zero-based line indices into a HashSet through range helpers that clamp to the log's
 * bounds and absorb overlaps. BuildOutputWithLineNumbers then prints that set in order, with
 * markers for the gaps. Line-range and tail modes print directly, and missing or non-positive
 * arguments come back as error text in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.SemanticKernel;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.AI.Plugins
{
    [UsedImplicitly]
    public class ServerTaskAIPlugin : IAIPlugin
    {
        /// <summary>
        /// This is also the tool name that GetChildServerTasks' description tells the model to call
        /// for a child's log, so renaming one means updating the other.
        /// </summary>
        private const string Name = "GetServerTaskRaw";
        private const int DefaultHeaderLines = 10;
        private const int DefaultTailLines = 50;
        /// <summary>
        /// Lines of this length or shorter are never counted as log-level lines; a line needs at
        /// least 22 characters.
        /// </summary>
        private const int MinLogLineLength = 21;
        /// <summary>
        /// Only this many leading characters are searched for a level word, so the word 'error'
        /// later in a message does not make the line match.
        /// </summary>
        private const int LogLevelSectionLength = 30;

        readonly IMediator mediator;

        public ServerTaskAIPlugin(IMediator mediator)
        {
            this.mediator = mediator;
        }

        [KernelFunction(Name)]
        [Description("Retrieves deployment/task logs for analysis. Supports multiple retrieval strategies:\n\nDEFAULT (no parameters): Returns a smart failure-focused summary (~200-500 lines):\n- Task metadata (header)\n- All Error/Fatal/Warning lines with 3 lines of context\n- Last 50 lines of the log\nPerfect for initial failure diagnosis.\n\nADVANCED MODES (specify retrievalMode parameter):\n- 'Search': Find specific pattern with context. Requires searchPattern, optional contextLines (default: 3).\n  Example: searchPattern='Azure.*conflict', contextLines=5\n- 'LineRange': Get specific line range. Requires startLine and lineCount.\n  Example: startLine=1000, lineCount=100\n- 'Tail': Get last N lines. Requires lineCount.\n  Example: lineCount=200\n- 'LogLevel': Filter by log levels with context. Requires logLevels (comma-separated), optional contextLines.\n  Example: logLevels='Error,Fatal,Warning', contextLines=5\n\nSTRATEGY: Start with default call to identify issues, then use advanced modes to investigate specific areas.")]
        public async Task<GetServerTaskRawResponse> Invoke(
            string serverTaskId,
            CancellationToken cancellationToken,
            LogRetrievalMode retrievalMode = LogRetrievalMode.SmartSummary,
            string? searchPattern = null,
            int contextLines = 3,
            int startLine = 0,
            int lineCount = 0,
            string? logLevels = null)
        {
            var response = await mediator.Request(
                new GetServerTaskRawRequest(serverTaskId.ToServerTaskId()),
                cancellationToken);

            // An empty log yields one empty line rather than none. contextLines serves
            // SmartSummary, Search and LogLevel; startLine is read only by LineRange, and
            // lineCount only by LineRange and Tail.
            var allLines = response.Contents.Split(Environment.NewLine);

            // Route to appropriate retrieval method based on mode
            var result = retrievalMode switch
            {
                LogRetrievalMode.SmartSummary => GetSmartSummary(allLines, contextLines),
                LogRetrievalMode.Search => GetSearchResults(allLines, searchPattern ?? "", contextLines),
                LogRetrievalMode.LineRange => GetLineRange(allLines, startLine, lineCount),
                LogRetrievalMode.Tail => GetTail(allLines, lineCount),
                LogRetrievalMode.LogLevel => GetLogLevel(allLines, logLevels ?? "Error,Fatal", contextLines),
                _ => GetSmartSummary(allLines, contextLines)
            };

            // Undefined enum values fall back to SmartSummary. A null searchPattern becomes empty,
            // so Search returns its error text. The server's preferred file name is passed through
            // unchanged.
            return new GetServerTaskRawResponse(result, response.PreferredFileName);
        }

        #region Line Number Management Helpers

        /// <summary>
        /// Adds a range of line numbers to the included lines set, ensuring they're within bounds.
        /// </summary>
        private static void AddLineRange(HashSet<int> includedLines, int startLine, int endLine, int maxLineIndex)
        {
            // Clamping lets callers pass ranges that run past either end: in a 5-line log, a match
            // at index 1 with 3 context lines asks for -2..4 and adds 0..4. When start exceeds
            // end, nothing is added.
            var adjustedStart = Math.Max(0, startLine);
            var adjustedEnd = Math.Min(maxLineIndex, endLine);
            for (int i = adjustedStart; i <= adjustedEnd; i++)
            {
                // Because this is a set, indices added by overlapping context windows, the header
                // and the tail are each kept only once.
                includedLines.Add(i);
            }
        }

        /// <summary>
        /// Adds header lines (first N lines of the log).
        /// </summary>
        private static void AddHeaderLines(HashSet<int> includedLines, int totalLines, int headerLineCount = DefaultHeaderLines)
        {
            // A log shorter than headerLineCount is clipped, so the whole log is included.
            AddLineRange(includedLines, 0, headerLineCount - 1, totalLines - 1);
        }

        /// <summary>
        /// Adds tail lines (last N lines of the log).
        /// </summary>
        private static void AddTailLines(HashSet<int> includedLines, int totalLines, int tailLineCount)
        {
            // When tailLineCount exceeds totalLines, the start goes negative and is clamped to 0,
            // so the whole log is included.
            AddLineRange(includedLines, totalLines - tailLineCount, totalLines - 1, totalLines - 1);
        }

        /// <summary>
        /// Finds lines matching a predicate and adds them with context lines.
        /// </summary>
        private static void AddMatchingLinesWithContext(
            HashSet<int> includedLines,
            string[] allLines,
            Func<string, bool> predicate,
            int contextLines)
        {
            for (int i = 0; i < allLines.Length; i++)
            {
                if (predicate(allLines[i]))
                {
                    // Each match adds a window of contextLines on both sides. A negative
                    // contextLines makes start exceed end, so even the matching line is not added.
                    AddLineRange(includedLines, i - contextLines, i + contextLines, allLines.Length - 1);
                }
            }
        }

        /// <summary>
        /// Builds output with line numbers and optional separators for omitted lines.
        /// </summary>
        private static string BuildOutputWithLineNumbers(
            string[] allLines,
            HashSet<int> includedLines,
            string? header = null,
            Func<int, string>? linePrefix = null)
        {
            var result = new StringBuilder();

            if (!string.IsNullOrEmpty(header))
            {
                result.AppendLine(header);
                result.AppendLine();
            }

            // A HashSet has no order, so the indices are sorted before printing.
            var orderedLines = includedLines.OrderBy(x => x).ToList();
            for (int i = 0; i < orderedLines.Count; i++)
            {
                var lineNum = orderedLines[i];

                // Add separator if lines are not consecutive
                if (i > 0 && lineNum > orderedLines[i - 1] + 1)
                {
                    // This is the gap between two kept indices: keeping 9 and then 37 gives 37 - 9
                    // - 1 = 27 omitted lines.
                    var omitted = lineNum - orderedLines[i - 1] - 1;
                    result.AppendLine($"... [{omitted} lines omitted] ...");
                }

                var prefix = linePrefix?.Invoke(lineNum) ?? "";
                // Indices are zero-based internally but printed one-based, the same as in the
                // LineRange and Tail output.
                result.AppendLine($"{prefix}Line {lineNum + 1}: {allLines[lineNum]}");
            }

            return result.ToString();
        }

        #endregion

        #region Retrieval Strategy Implementations

        private static string GetSmartSummary(string[] allLines, int contextLines)
        {
            var includedLines = new HashSet<int>();

            // 1. Get header lines (task metadata)
            AddHeaderLines(includedLines, allLines.Length, DefaultHeaderLines);

            // 2. Get all error/fatal/warning lines with context
            AddMatchingLinesWithContext(includedLines, allLines, IsErrorLine, contextLines);

            // 3. Get tail lines (latest activity)
            AddTailLines(includedLines, allLines.Length, DefaultTailLines);

            // Example: a 100-line log with one error at index 40 and 3 context lines keeps 0..9,
            // 37..43 and 50..99, printed with markers for 27 and 6 omitted lines. No header text
            // is added in this mode.
            return BuildOutputWithLineNumbers(allLines, includedLines);
        }

        private static string GetSearchResults(string[] allLines, string searchPattern, int contextLines)
        {
            if (string.IsNullOrWhiteSpace(searchPattern))
                return "Error: searchPattern is required for Search mode.";

            var includedLines = new HashSet<int>();
            // The pattern is a case-insensitive regular expression, not plain text. An invalid
            // pattern makes this constructor throw an exception, which reaches the caller instead
            // of becoming error text.
            var regex = new System.Text.RegularExpressions.Regex(searchPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            AddMatchingLinesWithContext(includedLines, allLines, line => regex.IsMatch(line), contextLines);

            if (includedLines.Count == 0)
                return $"No matches found for pattern: {searchPattern}";

            // The count includes context lines, not just matches: one match with 3 context lines
            // in the middle of a log reports 7.
            var header = $"Found {includedLines.Count} lines matching pattern: {searchPattern}";
            return BuildOutputWithLineNumbers(
                allLines,
                includedLines,
                header,
                lineNum => regex.IsMatch(allLines[lineNum]) ? ">>> " : "    ");
        }

        private static string GetLineRange(string[] allLines, int startLine, int lineCount)
        {
            if (lineCount <= 0)
                return "Error: lineCount must be greater than 0 for LineRange mode.";

            var actualStart = Math.Max(0, startLine);
            var actualEnd = Math.Min(allLines.Length, startLine + lineCount);
            var result = new StringBuilder();

            result.AppendLine($"Lines {actualStart + 1} to {actualEnd} of {allLines.Length}:");
            result.AppendLine();

            for (int i = actualStart; i < actualEnd; i++)
            {
                result.AppendLine($"Line {i + 1}: {allLines[i]}");
            }

            return result.ToString();
        }

        private static string GetTail(string[] allLines, int lineCount)
        {
            if (lineCount <= 0)
                return "Error: lineCount must be greater than 0 for Tail mode.";

            // Asking for more lines than exist starts at 0: lineCount 200 on a 120-line log prints
            // the whole log under 'Last 120 lines of 120'.
            var actualStart = Math.Max(0, allLines.Length - lineCount);
            var result = new StringBuilder();

            result.AppendLine($"Last {Math.Min(lineCount, allLines.Length)} lines of {allLines.Length}:");
            result.AppendLine();

            for (int i = actualStart; i < allLines.Length; i++)
            {
                result.AppendLine($"Line {i + 1}: {allLines[i]}");
            }

            return result.ToString();
        }

        private static string GetLogLevel(string[] allLines, string logLevels, int contextLines)
        {
            // Entries are trimmed and blank ones dropped, so ' Error, ,Fatal ' yields Error and
            // Fatal, while ',,' leaves no levels and returns the error text below.
            var levels = logLevels.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (levels.Length == 0)
                return "Error: logLevels must contain at least one level for LogLevel mode.";

            var includedLines = new HashSet<int>();

            AddMatchingLinesWithContext(includedLines, allLines, line => MatchesLogLevel(line, levels), contextLines);

            if (includedLines.Count == 0)
                return $"No lines found matching log levels: {logLevels}";

            // As in search mode, this count includes the context lines around each match.
            var header = $"Found {includedLines.Count} lines for log levels: {logLevels}";
            return BuildOutputWithLineNumbers(allLines, includedLines, header);
        }

        #endregion

        #region Line Matching Helpers

        /// <summary>
        /// Checks if a line matches any of the given log levels.
        /// Log levels are typically at the start of the line (after timestamp).
        /// </summary>
        private static bool MatchesLogLevel(string line, params string[] levels)
        {
            // Short lines are rejected before slicing. A 22-character line is then searched whole,
            // while a 40-character line is searched only in its first 30 characters, for each
            // level as a case-insensitive substring.
            if (line.Length <= MinLogLineLength)
                return false;

            var logLevelSection = line[..Math.Min(LogLevelSectionLength, line.Length)];
            return levels.Any(level => logLevelSection.Contains(level, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Identifies Error/Fatal/Warning lines in Octopus log format.
        /// Log levels are typically at the start of the log line (after timestamp).
        /// </summary>
        private static bool IsErrorLine(string line)
        {
            // The default summary uses this check. LogLevel mode instead uses the caller's levels,
            // which default in Invoke to Error and Fatal without Warning.
            return MatchesLogLevel(line, "Error", "Fatal", "Warning");
        }

        #endregion

        /// <summary>
        /// Retrieves a lightweight summary of child server tasks for a given parent task.
        /// Use this when the parent task log mentions child or sub-deployment failures
        /// (e.g. "Deploy a Release" steps that create child deployments).
        /// Returns each child's ID, description, state, and error message.
        /// You can then call GetServerTaskRaw on specific failed children to get their detailed logs.
        /// </summary>
        [KernelFunction("GetChildServerTasks")]
        [Description("Retrieves a lightweight summary of child server tasks for a given parent task.\n" +
                      "Use this when the parent task log mentions child or sub-deployment failures (e.g. 'Deploy a Release' steps that create child deployments).\n" +
                      "Returns each child's ID, description, state, and error message. " +
                      "You can then call GetServerTaskRaw on specific failed children to get their detailed logs.")]
        public async Task<GetChildServerTasksResponse> GetChildServerTasks(string parentServerTaskId, CancellationToken cancellationToken)
        {
            // The mediator response is returned as it is, with none of the trimming or filtering
            // that the log tool applies.
            var response = await mediator.Request(
                new GetChildServerTasksRequest(parentServerTaskId.ToServerTaskId()),
                cancellationToken);

            return response;
        }
    }
}
