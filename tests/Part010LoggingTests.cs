/*
 * Exercises the logging pieces through Serilog's own types. The pieces are a recent-events sink
 * wired into a logger configuration, an enricher that lowers or drops framework noise by source
 * context, a per-source level filter for Halibut, and reading OTLP exporter settings through an
 * environment lookup. Events are built by hand, so the enricher and filters are called directly
 * with no logger pipeline in between.
 */
using Octopus.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;

namespace Octopus.Tests;

public class Part010LoggingTests
{
    /// <summary>
    /// The SourceContext property is added only when a context is given, so a null context yields
    /// an event with no properties at all, which the first Halibut filter check relies on.
    /// </summary>
    static LogEvent Event(LogEventLevel level, string? sourceContext, string text = "message")
    {
        var properties = sourceContext is null ? [] : new[] { new LogEventProperty("SourceContext", new ScalarValue(sourceContext)) };
        return new LogEvent(DateTimeOffset.Now, level, null, new MessageTemplateParser().Parse(text), properties);
    }

    [Fact]
    public void RecentLogsKeepTheLatestHundredEvents()
    {
        // The sink is a static singleton shared with any other logger wired the same way, so the
        // checks below allow a range of counts and look only at the latest entry of this template.
        using (var logger = new LoggerConfiguration().WireUpRecentLogs().CreateLogger())
        {
            for (var i = 0; i < 150; i++)
                logger.Information("recent {Number}", i);
            logger.Debug("below the sink's level");
        }

        var recent = RecentInMemorySink.Instance.GetRecentLogs().ToArray();
        // 150 events are written and at most 100 kept, and with i running from 0 to 149 the last
        // kept one of this template must render as recent 149.
        Assert.InRange(recent.Length, 1, 100);
        Assert.Equal("recent 149", recent.Last(e => e.MessageTemplate.Text == "recent {Number}").RenderMessage());
        Assert.DoesNotContain(recent, e => e.MessageTemplate.Text == "below the sink's level");
    }

    [Fact]
    public void NoiseReductionDemotesAspNetCoreAndDropsHostingDiagnosticsUnlessImportant()
    {
        var enricher = new MicrosoftNoiseReductionEnricher();

        var aspNetCore = Event(LogEventLevel.Information, "Microsoft.AspNetCore.Routing.EndpointMiddleware");
        enricher.Enrich(aspNetCore, null!);
        Assert.Equal(LogEventLevel.Verbose, aspNetCore.Level);

        var warning = Event(LogEventLevel.Warning, "Microsoft.AspNetCore.Routing.EndpointMiddleware");
        enricher.Enrich(warning, null!);
        Assert.Equal(LogEventLevel.Warning, warning.Level);

        // Hosting diagnostics at Information are dropped outright while Error passes, and sources
        // outside the framework are left enabled.
        Assert.False(enricher.IsEnabled(Event(LogEventLevel.Information, "Microsoft.AspNetCore.Hosting.Diagnostics")));
        Assert.True(enricher.IsEnabled(Event(LogEventLevel.Error, "Microsoft.AspNetCore.Hosting.Diagnostics")));
        Assert.True(enricher.IsEnabled(Event(LogEventLevel.Information, "Octopus.Server")));
    }

    [Fact]
    public void HalibutFilterPassesOtherSourcesAndHalibutOnlyFromItsLevel()
    {
        Assert.True(new HalibutLogEventFilter(null).IsEnabled(Event(LogEventLevel.Debug, null)));
        // With no level given, every Halibut event is filtered out, even Fatal, while sourceless
        // events pass.
        Assert.False(new HalibutLogEventFilter(null).IsEnabled(Event(LogEventLevel.Fatal, "Halibut.Transport")));

        var filter = new HalibutLogEventFilter(LogEventLevel.Warning);
        Assert.True(filter.IsEnabled(Event(LogEventLevel.Information, "Octopus.Tentacles")));
        Assert.False(filter.IsEnabled(Event(LogEventLevel.Information, "Halibut.Transport")));
        Assert.True(filter.IsEnabled(Event(LogEventLevel.Warning, "Halibut.Transport")));
    }

    [Fact]
    public void OtlpEndpointFallsBackToTheBaseEndpointWithTheSignalPath()
    {
        var variables = new Dictionary<string, string?>
        {
            ["OTEL_EXPORTER_OTLP_ENDPOINT"] = "http://127.0.0.1:4318/",
            ["OTEL_EXPORTER_OTLP_HEADERS"] = "api-key=secret,tenant=a",
            ["OTEL_EXPORTER_OTLP_TRACES_ENDPOINT"] = "http://127.0.0.1:4318/custom/traces"
        };

        // LOGS has no endpoint of its own, so the base endpoint plus v1/logs is used, with the
        // base's trailing slash not doubled; TRACES has its own endpoint, which is taken as
        // written.
        var logs = OtelExporterConfiguration.ReadConfigurationFromEnvironment("LOGS", key => variables.GetValueOrDefault(key))!;
        Assert.Equal("http://127.0.0.1:4318/v1/logs", logs.Endpoint);
        Assert.Equal([new OtelHeader("api-key", "secret"), new OtelHeader("tenant", "a")], logs.Headers!.GetValues());

        var traces = OtelExporterConfiguration.ReadConfigurationFromEnvironment("TRACES", key => variables.GetValueOrDefault(key))!;
        Assert.Equal("http://127.0.0.1:4318/custom/traces", traces.Endpoint);

        // A lookup returning only whitespace for every key yields no configuration, and a header
        // value may itself contain equals signs because only the first one splits name from value.
        Assert.Null(OtelExporterConfiguration.ReadConfigurationFromEnvironment("LOGS", _ => " "));
        Assert.Equal([new OtelHeader("token", "abc==")], new OtelHeaders("token=abc==").GetValues());
    }
}
