// Stand-in for Serilog.Sinks.Splunk (not served): formats an event as a Splunk HTTP Event
// Collector event, {"time":…,"event":{…}}, one a line.
using System.Globalization;
using System.IO;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;

namespace Serilog.Sinks.Splunk;

public class SplunkJsonFormatter : ITextFormatter
{
    static readonly JsonValueFormatter ValueFormatter = new("$type");
    readonly bool renderTemplate;

    public SplunkJsonFormatter(bool renderTemplate)
    {
        this.renderTemplate = renderTemplate;
    }

    public void Format(LogEvent logEvent, TextWriter output)
    {
        output.Write("{\"time\":\"");
        output.Write(logEvent.Timestamp.ToUnixTimeMilliseconds() / 1000.0m);
        output.Write("\",\"event\":{\"Level\":\"");
        output.Write(logEvent.Level);
        output.Write("\",\"MessageTemplate\":");
        JsonValueFormatter.WriteQuotedJsonString(logEvent.MessageTemplate.Text, output);
        if (renderTemplate)
        {
            output.Write(",\"RenderedMessage\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.RenderMessage(CultureInfo.InvariantCulture), output);
        }
        if (logEvent.Exception != null)
        {
            output.Write(",\"Exception\":");
            JsonValueFormatter.WriteQuotedJsonString(logEvent.Exception.ToString(), output);
        }
        if (logEvent.Properties.Count > 0)
        {
            output.Write(",\"Properties\":{");
            var delimiter = "";
            foreach (var property in logEvent.Properties)
            {
                output.Write(delimiter);
                delimiter = ",";
                JsonValueFormatter.WriteQuotedJsonString(property.Key, output);
                output.Write(':');
                ValueFormatter.Format(property.Value, output);
            }
            output.Write('}');
        }
        output.Write("}}");
        output.WriteLine();
    }
}
