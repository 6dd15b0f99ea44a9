using System.IO;
using Newtonsoft.Json;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess.TaskLogs;

/// <summary>
/// Rewrites a raw backup log line so its task id and file name use the remapped id from the
/// identity map.
/// </summary>
public class TaskLogFileSplitter
{
    readonly ImportContext context;

    public TaskLogFileSplitter(ImportContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// Returns null for a null input, and for a line whose id has no mapping (that case counts as a
    /// skipped file). Throws a controlled failure when no file name or id can be found.
    /// </summary>
    public TaskLogLine? Split(string? currentLine)
    {
        if (currentLine == null)
        {
            return null;
        }

        // We need to replace the ActivityElement ID in three places:
        // 1) The 'ID' field in the activity element (which we use to construct the file path in TaskLog.StoredFilePath);
        // 2) The task log 'FileName' field (which we use to identify blobs in TaskLog.StoredFilePath);
        // 3) The task log 'TaskId' field.

        var filename = GetFileNameFromTaskLogLine(currentLine);
        if (string.IsNullOrEmpty(filename))
        {
            throw new ControlledFailureException("Failed to find 'filename' for task log line.");
        }

        var originalId = GetOriginalIdFromFilename(filename);
        if (string.IsNullOrEmpty(originalId))
        {
            throw new ControlledFailureException("Failed to find 'original id' for task log line.");
        }
        // A log names its task but not the task's space, so the task is looked up in whichever
        // space it was matched.
        var newTaskLogId = context.IdentityMap.Identities
            .FirstOrDefault(i => i.DocumentType == typeof(Octopus.Core.Model.ServerTasks.ServerTask) && string.Equals(i.SourceId, originalId, System.StringComparison.OrdinalIgnoreCase))?.DestinationId;
        if (string.IsNullOrEmpty(newTaskLogId))
        {
            context.Result.Increment(ReplaceStatus.SkippedIncomplete, "TaskLog file");

            return null;
        }

        // This replaces every occurrence of the old id in the raw line, which covers the activity
        // element ID, FileName and TaskId fields together.
        currentLine = currentLine.Replace(originalId, newTaskLogId);
        // The name is lowercased so lines for the same task group onto one file, whatever case the
        // backup used.
        filename = filename.Replace(originalId, newTaskLogId).ToLowerInvariant();

        return new TaskLogLine(filename + ".txt", currentLine);
    }

    static string GetFileNameFromTaskLogLine(string currentLine)
    {
        // The file name is taken as the first value inside the line's opening token. Only the part
        // before any '/' is kept.
        var reader = new JsonTextReader(new StringReader(currentLine));
        reader.Read();
        var filename = reader.ReadAsString();
        var startOfSlash = filename.IndexOf("/", System.StringComparison.Ordinal);
        if (startOfSlash == -1)
        {
            return filename;
        }

        return filename.Substring(0, startOfSlash);
    }

    /// <summary>
    /// Example: "ServerTasks-12_abc" gives "ServerTasks-12". A name with no underscore is returned
    /// whole.
    /// </summary>
    static string GetOriginalIdFromFilename(string filename)
    {
        var startOfRandomString = filename.IndexOf("_");
        if (startOfRandomString == -1)
        {
            return filename;
        }

        return filename.Substring(0, startOfRandomString);
    }
}
