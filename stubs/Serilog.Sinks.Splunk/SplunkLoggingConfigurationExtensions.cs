// Stand-in for Serilog.Sinks.Splunk (not served): the EventCollector sink, posting batches of
// formatted events to a Splunk HTTP Event Collector with its token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog;

public static class SplunkLoggingConfigurationExtensions
{
    public static LoggerConfiguration EventCollector(
        this LoggerSinkConfiguration configuration,
        string splunkHost,
        string eventCollectorToken,
        ITextFormatter jsonFormatter,
        LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
        LoggingLevelSwitch? levelSwitch = null)
    {
        var sink = new EventCollectorSink(new Uri(splunkHost), eventCollectorToken, jsonFormatter);
        // Batches always use the default BatchingOptions; the library's EventCollector takes the
        // batch interval, batch size and queue limit as arguments and passes them on.
        return configuration.Sink(sink, new BatchingOptions(), restrictedToMinimumLevel, levelSwitch);
    }

    sealed class EventCollectorSink(Uri endpoint, string token, ITextFormatter formatter) : IBatchedLogEventSink
    {
        readonly HttpClient client = new();

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var body = new StringWriter();
            foreach (var logEvent in batch)
                formatter.Format(logEvent, body);

            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpoint, "services/collector/event"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Splunk", token);
            request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            using var response = await client.SendAsync(request);
            response.EnsureSuccessStatusCode();
        }
    }
}
