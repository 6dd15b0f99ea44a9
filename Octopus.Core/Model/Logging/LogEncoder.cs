using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Core.Model.Logging;

/// <summary>
/// A task log file holds one JSON array a line: the correlation id of the log (or of its block,
/// "parent/1"), the category, the time, the text and, if any, the detail.
/// </summary>
public class LogEncoder
{
    public string Encode(CorrelationId correlationId, ActivityLogEntry entry)
    {
        using var text = new StringWriter(CultureInfo.InvariantCulture);
        using (var writer = new JsonTextWriter(text))
        {
            writer.WriteStartArray();
            writer.WriteValue(correlationId.Value);
            writer.WriteValue(entry.Category.ToString());
            writer.WriteValue(entry.OccurredAt.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteValue(entry.MessageText);
            if (entry.Detail != null)
                writer.WriteValue(entry.Detail);
            writer.WriteEndArray();
        }

        return text + Environment.NewLine;
    }

    /// <summary>Reads a line's array; the reader stands on its start.</summary>
    public static Tuple<CorrelationId, ActivityLogEntry> ParseJson(JsonReader reader)
    {
        var correlationId = reader.ReadAsString() ?? throw new FormatException("A task log line lacks its correlation id.");
        var category = Enum.Parse<LogCategory>(reader.ReadAsString() ?? throw new FormatException("A task log line lacks its category."), true);
        var occurredAt = DateTimeOffset.Parse(reader.ReadAsString() ?? throw new FormatException("A task log line lacks its time."), CultureInfo.InvariantCulture);
        var message = reader.ReadAsString() ?? string.Empty;
        var detail = reader.Read() && reader.TokenType == JsonToken.String ? (string?)reader.Value : null;
        return Tuple.Create(new CorrelationId(correlationId), new ActivityLogEntry(occurredAt, category, message, detail));
    }
}
