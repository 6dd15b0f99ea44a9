/*
 * Holds the logging settings read by the extension methods, grouped per sink. Nullable per-sink
 * fields fall back there to the shared Logging.LogEventLevel or to built-in defaults, and nested
 * objects start non-null so chained access such as Logging.Seq.ServerUrl needs no null checks.
 */
using Serilog.Events;

namespace Octopus.Logging;

public class OctopusLoggingOptions
{
    /// <summary>
    /// Section returns the fixed key "Octopus".
    /// </summary>
    public static string Section => "Octopus";

    public LoggingOptions Logging { get; set; } = new();
    public OpenTelemetryOptions OpenTelemetry { get; set; } = new();

    public class LoggingOptions
    {
        public string? SelfLogPath { get; set; }
        public string? EnableSelfLog { get; set; }
        /// <summary>
        /// Information is the default used by any sink whose own level is unset, and it is the only
        /// level for OpenTelemetry.
        /// </summary>
        public LogEventLevel LogEventLevel { get; set; } = LogEventLevel.Information;
        public FileOptions File { get; set; } = new();
        public SeqOptions Seq { get; set; } = new();
        public SplunkOptions Splunk { get; set; } = new();
        public SumoLogicOptions SumoLogic { get; set; } = new();
    }

    public class FileOptions
    {
        public LogEventLevel? LogEventLevel { get; set; }
    }
    
    public class SeqOptions
    {
        public LogEventLevel? LogEventLevel { get; set; }
        public Uri? ServerUrl { get; set; }
        public string? ApiKey { get; set; }
        public int? QueueSizeLimit { get; set; } 
        public TimeSpan? ConnectionTimeout { get; set; } 
    }

    public class SplunkOptions
    {
        public LogEventLevel? LogEventLevel { get; set; }
        public Uri? Endpoint { get; set; }
        public string? EventCollectorToken { get; set; }
    }
    
    public class SumoLogicOptions
    {
        public LogEventLevel? LogEventLevel{ get; set; }
        public Uri? Endpoint { get; set; }
        public string? SourceName { get; set; }
        /// <summary>
        /// BatchPeriod is read as milliseconds when it builds the Sumo buffering time limit.
        /// </summary>
        public int? BatchPeriod { get; set; }
        public int? BatchSizeLimit { get; set; }
        public int? BatchQueueLimit { get; set; }
    }
    
    public class OpenTelemetryOptions
    {
        public LogOptions Logs { get; set; } = new();

        public class LogOptions
        {
            public string? Endpoint { get; set; }
            /// <summary>
            /// This raw header string is wrapped in OtelHeaders and is used only when the
            /// environment supplies no exporter configuration.
            /// </summary>
            public string? Headers { get; set; }
        }
    }
}
