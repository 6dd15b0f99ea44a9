using System;
using System.Linq;
using Octopus.Shared.Security.Masking;
using Serilog;

namespace Octopus.Shared.Diagnostics;

/// <summary>
/// Masks the given sensitive values in each text it is handed (longest first, so a value holding a shorter one is
/// masked whole) and hands the result to its output. A text that cannot be masked is logged and not handed on.
/// </summary>
public class SensitiveValueMasker(Action<string> output, string[] sensitiveValues, CustomStringMasker? masker = null)
{
    public const string Mask = "********";

    readonly string[] values = sensitiveValues.Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderByDescending(v => v.Length).ToArray();

    public void SafeSanitize(string text, ILogger? logger = null)
    {
        try
        {
            output(Sanitize(text));
        }
        catch (Exception ex)
        {
            logger?.Error(ex, "Failed to mask sensitive values");
        }
    }

    public string Sanitize(string text)
        => values.Aggregate(text, (current, value) => current.Replace(value, masker?.Mask(value) ?? Mask, StringComparison.Ordinal));

    /// <summary>Each text is handed on as it is masked, so nothing is held back.</summary>
    public void Flush()
    {
    }
}

/// <summary>The masker whose output takes, beside each masked text, the state it was handed with (a log line's time, say).</summary>
public class SensitiveValueMasker<TState>(Action<string, TState> output, string[] sensitiveValues, CustomStringMasker? masker = null)
{
    readonly SensitiveValueMasker values = new(_ => { }, sensitiveValues, masker);

    public void SafeSanitize(string text, TState state, ILogger? logger = null)
    {
        try
        {
            output(values.Sanitize(text), state);
        }
        catch (Exception ex)
        {
            logger?.Error(ex, "Failed to mask sensitive values");
        }
    }
}
