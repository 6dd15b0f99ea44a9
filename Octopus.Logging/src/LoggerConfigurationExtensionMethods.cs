/*
 * Adds sinks and enrichers to a Serilog LoggerConfiguration from OctopusLoggingOptions, with each
 * method returning the configuration so calls can be chained. Each sink's level is its own option
 * when set, otherwise the shared Logging.LogEventLevel. The Seq and Sumo methods fill some gaps
 * from environment variables, and each of Seq, Splunk, Sumo and OpenTelemetry leaves the
 * configuration unchanged when no endpoint is found. NLog, Seq, Splunk and Sumo sit in
 * sub-loggers, so their level limits affect only their own output.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Exceptions.Core;
using Serilog.Sinks.OpenTelemetry;
using Serilog.Sinks.Splunk;

namespace Octopus.Logging;

public static class LoggerConfigurationExtensionMethods
{
    public static LoggerConfiguration WireUpNLog(this LoggerConfiguration loggerConfiguration, OctopusLoggingOptions options)
    {
        // The file-level override is named for files but sets the minimum level of the NLog sink.
        var logEventLevel = options.Logging.File.LogEventLevel ?? options.Logging.LogEventLevel;
        // The template renders only the message text; properties and the exception are handed to
        // NLog separately by the sink.
        var formatter = new Serilog.Formatting.Display.MessageTemplateTextFormatter("{Message}");
        var nLogSink = new NLogBatchingSink(formatter);
        // Bounds the batching queue for the NLog sink to 1024 events.
        var nLogSinkBatchingOptions = new BatchingOptions {QueueLimit = 1024};
        return loggerConfiguration.WriteTo
                                  .Logger(config => config.WriteTo.Sink(nLogSink, nLogSinkBatchingOptions, logEventLevel));
    }
    
    public static LoggerConfiguration WireUpRecentLogs(this LoggerConfiguration loggerConfiguration)
    {
        return loggerConfiguration.WriteTo.Sink(RecentInMemorySink.Instance, LogEventLevel.Information);
    }

    public static LoggerConfiguration AttemptToWireUpSeq(this  LoggerConfiguration loggerConfiguration, OctopusLoggingOptions options)
    {
        // Configured options take precedence over the Seq_ServerUri environment variable, and
        // constructing the Uri throws if that variable holds a malformed address.
        var seqServer = options.Logging.Seq.ServerUrl ?? 
                        (Environment.GetEnvironmentVariable("Seq_ServerUri") is {} seqServerEnv ? new Uri(seqServerEnv) : null);

        if (seqServer is null)
            return loggerConfiguration;


        var seqApiKey = options.Logging.Seq.ApiKey ?? Environment.GetEnvironmentVariable("Seq_ApiKey") ?? string.Empty;
        var logEventLevel = options.Logging.Seq.LogEventLevel ?? options.Logging.LogEventLevel;
        // One switch gates the sub-logger's minimum level and is also given to the Seq sink, while
        // the sink's own restriction is Verbose, so only the switch filters events.
        var logLevelSwitch = new LoggingLevelSwitch(logEventLevel);
        var queueSizeLimit = options.Logging.Seq.QueueSizeLimit ??
            5000;
        return loggerConfiguration.WriteTo
            .Logger(config => config.MinimumLevel
                .ControlledBy(logLevelSwitch)
                .WriteTo
                .Seq(
                    seqServer.ToString(),
                    LogEventLevel.Verbose,
                    1000,
                    null,
                    seqApiKey,
                    null,
                    null,
                    262144,
                    logLevelSwitch,
                    new SocketsHttpHandler()
                    {
                        DefaultProxyCredentials = CredentialCache.DefaultCredentials,
                        ConnectTimeout = options.Logging.Seq.ConnectionTimeout ?? TimeSpan.FromSeconds(10),
                    },
                    null,
                    queueSizeLimit));
    }

    public static LoggerConfiguration AttemptToWireUpSplunk(this LoggerConfiguration loggerConfiguration, OctopusLoggingOptions options)
    {
        var splunkEndpoint = options.Logging.Splunk.Endpoint;
        
        // Unlike Seq and Sumo, Splunk has no environment variable fallback: with no configured
        // endpoint the sink is skipped.
        if (splunkEndpoint is null)
            return loggerConfiguration;
        
        var eventCollectorToken = options.Logging.Splunk.EventCollectorToken ?? string.Empty;
        var logEventLevel = options.Logging.Splunk.LogEventLevel ?? options.Logging.LogEventLevel;
        var logLevelSwitch = new LoggingLevelSwitch(logEventLevel);
        var formatter = new SplunkJsonFormatter(true);

        return loggerConfiguration.WriteTo
            .Logger(config => config
                .WriteTo
                .EventCollector(splunkEndpoint.ToString(), eventCollectorToken, formatter, levelSwitch: logLevelSwitch));
    }

    public static LoggerConfiguration AttemptToWireUpSumo(this LoggerConfiguration loggerConfiguration, OctopusLoggingOptions options)
    {
        // Options win over the SumoLogic_Endpoint and SumoLogic_Source_Name variables, and the
        // source name finally falls back to this assembly's name.
        var sumoEndpoint = options.Logging.SumoLogic.Endpoint ??
            (Environment.GetEnvironmentVariable("SumoLogic_Endpoint") is { } sumoEndpointEnv ? new Uri(sumoEndpointEnv) : null);

        if (sumoEndpoint is null) 
            return loggerConfiguration;
            
        var sourceName = options.Logging.SumoLogic.SourceName ??
            Environment.GetEnvironmentVariable("SumoLogic_Source_Name") ??
            typeof(LoggerConfigurationExtensionMethods).Assembly.GetName().Name;

        // Defaults: a 2000 ms buffering period, batches of up to 100 events and a queue of 1000.
        var batchPeriod = options.Logging.SumoLogic.BatchPeriod ?? 2000;
        var batchSizeLimit = options.Logging.SumoLogic.BatchSizeLimit ?? 100;
        var batchQueueLimit = options.Logging.SumoLogic.BatchQueueLimit ?? 1000;
        var logEventLevel = options.Logging.SumoLogic.LogEventLevel ?? options.Logging.LogEventLevel;

        var formatter = new Serilog.Formatting.Compact.RenderedCompactJsonFormatter();
        var sumoSink = new SumoLogicBatchingSink(formatter, sumoEndpoint, sourceName);
        var sumoBatchingOptions = new BatchingOptions
        {
            BatchSizeLimit = batchSizeLimit,
            QueueLimit = batchQueueLimit,
            EagerlyEmitFirstEvent = false,
            BufferingTimeLimit = TimeSpan.FromMilliseconds(batchPeriod)
        };
        return loggerConfiguration.WriteTo
                                  .Logger(config => config.WriteTo.Sink(sumoSink, sumoBatchingOptions, logEventLevel));
    }

    public static LoggerConfiguration AttemptToWireUpOpenTelemetry(this LoggerConfiguration loggerConfiguration, OctopusLoggingOptions options)
    {
        // Unlike Seq, the environment takes precedence here: when it yields an exporter
        // configuration, both its endpoint and its headers replace the options.
        var otelExporterConfiguration = OtelExporterConfiguration.ReadLogsConfigurationFromEnvironment();
        var endpoint = otelExporterConfiguration is not null ? otelExporterConfiguration.Endpoint : options.OpenTelemetry.Logs.Endpoint;
        var headers = otelExporterConfiguration is not null ? otelExporterConfiguration.Headers : (options.OpenTelemetry.Logs.Headers != null ? new OtelHeaders(options.OpenTelemetry.Logs.Headers) : null);

        if (endpoint is null) 
            return loggerConfiguration;
        
        // When there are no headers the sink gets an empty dictionary rather than null.
        var headersDictionary = headers?.GetValues().ToDictionary(v => v.Key, v => v.Value) ?? new Dictionary<string, string>();

        loggerConfiguration.WriteTo.OpenTelemetry(sinkOptions =>
        {
            // This sink uses the shared level, because no per-sink level exists for OpenTelemetry,
            // and it is attached directly rather than through a sub-logger.
            sinkOptions.LevelSwitch = new LoggingLevelSwitch(options.Logging.LogEventLevel);
            sinkOptions.Endpoint = endpoint;
            sinkOptions.Headers = headersDictionary;
            sinkOptions.Protocol = OtlpProtocol.HttpProtobuf;
            sinkOptions.ResourceAttributes = new Dictionary<string, object> { { "service.name", "OctopusServer" } };
        });

        return loggerConfiguration;
    }
    
    public static LoggerConfiguration WireUpAdditionalSinks(this LoggerConfiguration loggerConfiguration, IEnumerable<ILogEventSink> sinks)
    {
        // Threads the configuration through each sink in turn, adding each with no level
        // restriction; an empty sequence returns the configuration untouched.
        return sinks.Aggregate(
                loggerConfiguration,
                (config, sink) => config.WriteTo.Sink(sink)
                );

    }
    
    [SuppressMessage("ReSharper", "RedundantExplicitParamsArrayCreation")]
    public static LoggerConfiguration EnrichWithExceptionDetails(this LoggerConfiguration loggerConfiguration)
    {
        // Adds the default exception destructurers plus ones for SQL Server exceptions and EF Core
        // update exceptions, and leaves StackTrace and TargetSite out of the captured details.
        return loggerConfiguration.Enrich.WithExceptionDetails(new DestructuringOptionsBuilder()
                                                                    .WithDefaultDestructurers()
                                                                    .WithDestructurers(
                                                                        [
                                                                            new Serilog.Exceptions.MsSqlServer.Destructurers.SqlExceptionDestructurer(),
                                                                            new Serilog.Exceptions.EntityFrameworkCore.Destructurers.DbUpdateExceptionDestructurer()

                                                                        ])
                                                                    .WithIgnoreStackTraceAndTargetSiteExceptionFilter());
        
        

    }
}
