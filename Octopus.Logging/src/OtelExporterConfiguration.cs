/*
 * Builds an OTLP exporter configuration for one signal from environment variables. It prefers the
 * signal-specific endpoint and headers and falls back to the general ones. It returns null when no
 * endpoint is set, and keeps headers as an unparsed OtelHeaders string.
 */
namespace Octopus.Logging;

public record OtelExporterConfiguration(string Endpoint, OtelHeaders? Headers)
{
    public static OtelExporterConfiguration? ReadLogsConfigurationFromEnvironment() => ReadConfigurationFromEnvironment("LOGS");

    public static OtelExporterConfiguration? ReadTracesConfigurationFromEnvironment() => ReadConfigurationFromEnvironment("TRACES");

    public static OtelExporterConfiguration? ReadMetricsConfigurationFromEnvironment() => ReadConfigurationFromEnvironment("METRICS");

    /// <summary>
    /// getEnvVar lets callers replace the variable lookup; signal goes into the variable names
    /// exactly as given and is lowercased only for the appended path.
    /// </summary>
    public static OtelExporterConfiguration? ReadConfigurationFromEnvironment(string signal, Func<string, string?>? getEnvVar = null)
    {
        getEnvVar ??= Environment.GetEnvironmentVariable;

        var endpoint = getEnvVar($"OTEL_EXPORTER_OTLP_{signal}_ENDPOINT");
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            // From the specification: ... otherwise “/v1/{signal}” is appended.
            endpoint = getEnvVar("OTEL_EXPORTER_OTLP_ENDPOINT");
            // Trimming the trailing slash avoids a double slash, so base "X/" with signal TRACES
            // yields "X/v1/traces"; a signal-specific endpoint is used as given, without this
            // suffix.
            if (!string.IsNullOrWhiteSpace(endpoint)) endpoint = $"{endpoint.TrimEnd('/')}/v1/{signal.ToLower()}";
        }

        if (string.IsNullOrWhiteSpace(endpoint))
            return null;

        var headersValue = getEnvVar($"OTEL_EXPORTER_OTLP_{signal}_HEADERS");
        if (string.IsNullOrWhiteSpace(headersValue))
            headersValue = getEnvVar("OTEL_EXPORTER_OTLP_HEADERS");
        // A whitespace-only header value counts as absent, so no OtelHeaders is created.
        if (string.IsNullOrWhiteSpace(headersValue))
            headersValue = null;

        var headers = headersValue == null ? null : new OtelHeaders(headersValue);

        // Format specification: https://opentelemetry.io/docs/specs/otel/protocol/exporter/
        return new OtelExporterConfiguration(endpoint, headers);
    }
}
