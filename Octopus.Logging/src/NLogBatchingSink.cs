/*
 * Forwards batched Serilog events to NLog, one NLog event per Serilog event. The NLog logger is
 * named after the SourceContext, and the level, exception, rendered message and every property are
 * carried over. Each event is written synchronously inside the batch call.
 */
using NLog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog.Common;

namespace Octopus.Logging;

internal class NLogBatchingSink : IBatchedLogEventSink
{
    private readonly ITextFormatter textFormatter;

    public NLogBatchingSink(ITextFormatter textFormatter)
    {
        this.textFormatter = textFormatter;
    }

    public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
    {
        // Awaiting a completed task only satisfies the async signature, and the writes below run
        // synchronously.
        await Task.CompletedTask;

        foreach (var logEvent in batch)
            WriteLogEvent(logEvent);
    }

    public async Task OnEmptyBatchAsync()
    {
        await Task.CompletedTask;
    }

    void WriteLogEvent(LogEvent logEvent)
    {
        var mappedLogLevel = GetMappedLogLevel(logEvent.Level);
        var exception = logEvent.Exception;

        string loggerName = "Default";
        // Only a scalar string SourceContext names the logger; otherwise "Default" is used.
        if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContextProp))
        {
            if (sourceContextProp is ScalarValue { Value: string value })
            {
                loggerName = value;
            }
        }

        using var writer = new System.IO.StringWriter();
        textFormatter.Format(logEvent, writer);

        var nLogEvent = new LogEventInfo(mappedLogLevel, loggerName, writer.ToString()) {Exception = exception};
        foreach (var (eventKey, eventProp) in logEvent.Properties)
        {
            // The "l" format renders string scalars without quotes, while other values keep
            // Serilog's default rendering.
            var format = eventProp is ScalarValue { Value: string } ? "l" : null;
            nLogEvent.Properties[eventKey] = eventProp.ToString(format, null);
        }
            
        var logger = NLog.LogManager.GetLogger(loggerName);
        logger.Log(nLogEvent);  
    }
    
    static LogLevel GetMappedLogLevel(LogEventLevel source)
    {
        return source switch
        {
            LogEventLevel.Verbose => LogLevel.Trace,
            LogEventLevel.Debug => LogLevel.Debug,
            LogEventLevel.Information => LogLevel.Info,
            LogEventLevel.Warning => LogLevel.Warn,
            LogEventLevel.Error => LogLevel.Error,
            LogEventLevel.Fatal => LogLevel.Fatal,
            _ => LogLevel.Trace
        };
    }
}
