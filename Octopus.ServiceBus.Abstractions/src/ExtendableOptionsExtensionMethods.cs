/*
 * Copies every header from a read-only dictionary onto any NServiceBus options object, using one
 * SetHeader call per entry.
 */
using NServiceBus;
using NServiceBus.Extensibility;

namespace Octopus.ServiceBus.Abstractions;

public static class ExtendableOptionsExtensionMethods
{
    public static void SetHeaders(this ExtendableOptions options, IReadOnlyDictionary<string, string> headers)
    {
        foreach (var (key, value) in headers)
        {
            options.SetHeader(key, value);
        }
    }
}
