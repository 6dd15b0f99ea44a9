/*
 * Sends batches of Serilog events to a SumoLogic HTTP endpoint as one text/plain POST per batch,
 * formatted by the supplied formatter. Failed sends are not retried; the dropped count is logged
 * through the global logger. Those warnings carry a marker property, so this sink skips them if
 * they reach it again.
 */
using System.Net;
using System.Text;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Octopus.Logging;

internal class SumoLogicBatchingSink : IBatchedLogEventSink, IDisposable
{
    private static readonly string AlreadySeenKey = "AlreadySeenBySumoLogicBatchingSink";
    private readonly Uri endpointUri;
    private readonly ITextFormatter textFormatter;
    private readonly HttpClient httpClient;

    public SumoLogicBatchingSink(ITextFormatter textFormatter, Uri sumoEndpointUri, string sumoSourceName)
    {
        this.textFormatter = textFormatter;
        endpointUri = sumoEndpointUri;

        httpClient = new HttpClient();

        if (!string.IsNullOrWhiteSpace(sumoSourceName))
        {
            // Sent with every request; a blank source name leaves the header off.
            httpClient.DefaultRequestHeaders.Add("X-Sumo-Name", sumoSourceName);
        }
    }

    public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> events)
    {
        int logEventCount = 0;
        await using StringWriter writer = new();

        // Skipping marked events stops this sink's own failure warnings from feeding back into
        // another POST; with 5 events of which 2 are marked, 3 are written and counted.
        foreach (var logEvent in events.Where(e => !e.Properties.ContainsKey(AlreadySeenKey)))
        {
            textFormatter.Format(logEvent, writer);

            logEventCount++;
        }

        // An empty or fully marked batch sends no request.
        if (logEventCount == 0)
        {
            return;
        }

        var stringContent = new StringContent(writer.ToString(), Encoding.UTF8, "text/plain");

        try
        {
            // Any non-success status, including 429 throttling, only logs a warning with the
            // count, and the batch is dropped.
            var result = await httpClient.PostAsync(endpointUri, stringContent).ConfigureAwait(false);
            if (!result.IsSuccessStatusCode)
            {
                var logger = GetLogger();
                if (result.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    logger.Warning("SumoLogic throttled log ingest. {LogEventDropCount} log events dropped.", logEventCount);
                }
                else
                {
                    logger.Warning("Failed to send log events to SumoLogic. {LogEventDropCount} log events dropped. SumoLogic HTTP response: {HttpStatusCode}", logEventCount, result.StatusCode);
                }
            }
        }
        catch (Exception ex)
        {
            GetLogger().Warning(ex, "Failed to send log events to SumoLogic. {LogEventDropCount} log events dropped.", logEventCount);
        }
    }

    public async Task OnEmptyBatchAsync()
    {
        await Task.CompletedTask;
    }

    public void Dispose()
    {
        httpClient.Dispose();
    }

    static ILogger GetLogger()
    {
        return Log.Logger.ForContext<SumoLogicBatchingSink>().ForContext(AlreadySeenKey, new ScalarValue(true));
    }
}
