/*
 * Lowers the level of ASP.NET Core events to Verbose and, as a filter, drops ASP.NET Core hosting
 * diagnostics. Both paths exempt events from Warning to Fatal. Source contexts are matched with
 * unanchored, case-insensitive regexes, so a prefix before "Microsoft.AspNetCore" still matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Serilog.Core;
using Serilog.Events;

namespace Octopus.Logging;

/// <summary>
/// Records produced by sources that needs to be reduced in severity
/// </summary>
public class MicrosoftNoiseReductionEnricher : ILogEventEnricher, ILogEventFilter
{
    private static readonly Dictionary<Regex, LogEventLevel> NoiseSources = new()
    {
        {new Regex(@"Microsoft\.AspNetCore(\.?.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled), LogEventLevel.Verbose}
    };

    private static readonly Regex[] IgnoreUnlessImportant =
    {
        new Regex(@"Microsoft\.AspNetCore\.Hosting\.Diagnostics(\.?.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled),
    };

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        if (IsImportant(logEvent))
            return;

        var sourceContext = logEvent.TryGetSourceContext();
        if (sourceContext is null) return;
        
        // Takes the first pattern that matches the source context; with one entry, at most one can
        // match.
        var source = NoiseSources.Keys.Where(regex => regex.IsMatch(sourceContext)).FirstOrDefault();

        if (source is null) return;

        var messageLevel = NoiseSources[source];
        // Overwrites the event's Level in place by writing the field that backs the Level property
        // through reflection, so every later stage sees the lowered level.
        logEvent.GetType().GetField("<Level>k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.GetField)!.SetValue(logEvent, messageLevel);
    }

    public bool IsEnabled(LogEvent logEvent)
    {
        if (IsImportant(logEvent))
            return true;
        
        var sourceContext = logEvent.TryGetSourceContext();
        if(sourceContext is null) return true;
        
        // A matching source drops the event, because IsImportant already returned true for events
        // of Warning and above.
        var source = IgnoreUnlessImportant.Where(regex => regex.IsMatch(sourceContext)).FirstOrDefault();

        if(source is null) return true;

        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool IsImportant(LogEvent logEvent)
    {
        return logEvent.Level is >= LogEventLevel.Warning and <= LogEventLevel.Fatal;
    }
}
