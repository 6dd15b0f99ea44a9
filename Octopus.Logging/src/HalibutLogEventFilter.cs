/*
 * Filters Serilog events whose source context starts with "Halibut" against a minimum level. The
 * level is read case-insensitively from an environment variable or passed in. With no level, every
 * such event is dropped, while events from other sources or with no source context always pass.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Octopus.Logging;

public class HalibutLogEventFilter : ILogEventFilter
{
    public const string HalibutLogLevelEnvironmentVariable = "OCTOPUS__Logging__Context__Halibut__LogEventLevel";
    private readonly LogEventLevel? minimumLogEventLevel;

    public HalibutLogEventFilter()
    {
        if (Enum.TryParse(Environment.GetEnvironmentVariable(HalibutLogLevelEnvironmentVariable), true, out LogEventLevel parsed))
            minimumLogEventLevel = parsed;
    }
    
    public HalibutLogEventFilter(LogEventLevel? logEventLevel)
    {
        minimumLogEventLevel = logEventLevel;
    }

    public bool IsEnabled(LogEvent logEvent)
    {
        var sourceContext = logEvent.TryGetSourceContext();
        if(sourceContext is null) return true;
        
        if(!sourceContext.StartsWith("Halibut")) 
            return true;

        if (!minimumLogEventLevel.HasValue)
            return false;

        // Example: with a minimum of Warning, an Error event passes and an Information event is
        // dropped.
        return logEvent.Level >= minimumLogEventLevel;
    }
}
