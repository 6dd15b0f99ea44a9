using System;
using Octopus.Diagnostics;

namespace Octopus.Core.Model.Logging;

/// <summary>One line of a task log: when it happened, its category and its text.</summary>
public class ActivityLogEntry(DateTimeOffset occurredAt, LogCategory category, string messageText, string? detail = null)
{
    public DateTimeOffset OccurredAt { get; } = occurredAt;
    public LogCategory Category { get; } = category;
    public string MessageText { get; } = messageText;
    public string? Detail { get; } = detail;
}
