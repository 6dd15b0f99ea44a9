/*
 * Holds one parsed key and value from an OTLP headers variable.
 */
namespace Octopus.Logging;

public record OtelHeader(string Key, string Value);
