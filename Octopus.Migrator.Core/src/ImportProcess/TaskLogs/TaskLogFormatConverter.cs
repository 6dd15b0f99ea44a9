/*
 * Converts one task log line from the backup's JSON array form into the current log encoding and
 * keeps the file name it came with. The result is null, and nothing is written, for lines that are
 * not JSON arrays, lines that parse to no entry, lines that occurred before context.Oldest, and
 * lines that throw. Of these, only the old lines and the lines that throw are counted in
 * context.Result.
 */
#nullable enable
using System;
using System.IO;
using Newtonsoft.Json;
using Octopus.Core.Model.Logging;
using Octopus.Diagnostics;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess.TaskLogs;

public class TaskLogFormatConverter
{
    readonly ISystemLog systemLog;
    readonly ImportContext context;

    public TaskLogFormatConverter(ImportContext context, ISystemLog systemLog)
    {
        this.context = context;
        this.systemLog = systemLog;
    }

    public TaskLogLine? Process(TaskLogLine? input)
    {
        if (input == null)
        {
            return null;
        }

        try
        {
            var reader = OpenReader(input);
            if (reader is null)
            {
                return null;
            }

            // Lets the reader continue past the first top-level JSON value instead of treating
            // further content as an error.
            reader.SupportMultipleContent = true;

            var entry = ConvertEntry(reader, out var correlationId);

            if (entry is null)
            {
                return null;
            }

            if (context.Oldest > entry.OccurredAt)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "TaskLog line");

                return null;
            }

            var convertedEntry = EncodeNewFormat(correlationId, entry);

            return new TaskLogLine(input.FileName, convertedEntry);
        }
        catch (Exception ex)
        {
            context.Result.Increment(ReplaceStatus.Error, "Could not read task log line");
            systemLog.Error(ex, "Unable to read task log line: '" + input + "'");
            return null;
        }
    }

    static JsonTextReader? OpenReader(TaskLogLine input)
    {
        var reader = new JsonTextReader(new StringReader(input.Entry));
        reader.Read();
        if (reader.TokenType != JsonToken.StartArray)
        {
            return null;
        }

        return reader;
    }

    static ActivityLogEntry? ConvertEntry(JsonReader reader, out Octopus.Server.MessageContracts.Diagnostics.CorrelationId correlationId)
    {
        var entry = LogEncoder.ParseJson(reader);

        correlationId = entry.Item1;
        return entry.Item2;
    }

    static string EncodeNewFormat(Octopus.Server.MessageContracts.Diagnostics.CorrelationId correlationId, ActivityLogEntry entry)
    {
        var formatter = new LogEncoder();
        var encoded = formatter.Encode(correlationId, entry);

        // Trailing whitespace is trimmed because the writer adds its own line ending with
        // WriteLine.
        return encoded.TrimEnd();
    }
}
