/*
 * Reads an event's SourceContext property as plain text, trimming the spaces and double quotes of
 * its rendered value, or returns null when it is absent.
 */
using System.Runtime.CompilerServices;
using Serilog.Events;

namespace Octopus.Logging;

public static class LogEventExtensionMethods
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string? TryGetSourceContext(this LogEvent logEvent)
    {
        if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContextPropertyValue))
            return sourceContextPropertyValue.ToString().Trim(' ', '"');
        
        return null;
    }
}
