// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): the server's
// log, handed on to Serilog's logger, which the program configures.
using System;
using Serilog.Events;

namespace Octopus.Diagnostics;

public class SystemLog : ISystemLog
{
    readonly Serilog.ILogger? logger;

    public SystemLog(Serilog.ILogger? logger = null)
    {
        this.logger = logger;
    }

    public void Write(LogCategory category, Exception? error, string messageText)
        => (logger ?? Serilog.Log.Logger).Write(ToLevel(category), error, "{Message:l}", messageText);

    static LogEventLevel ToLevel(LogCategory category) => category switch
    {
        LogCategory.Trace => LogEventLevel.Verbose,
        LogCategory.Verbose => LogEventLevel.Debug,
        LogCategory.Info => LogEventLevel.Information,
        LogCategory.Warning => LogEventLevel.Warning,
        LogCategory.Error => LogEventLevel.Error,
        _ => LogEventLevel.Fatal
    };
}
