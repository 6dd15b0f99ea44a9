/*
 * Copies each dictionary entry onto SendOptions as a header, one SetHeader call per entry.
 * ContextExtensionMethods relies on it.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public static class SendOptionsExtensionMethods
{
    public static void SetHeaders(this SendOptions sendOptions, Dictionary<string, string> headers)
    {
        foreach (var kvp in headers)
        {
            sendOptions.SetHeader(kvp.Key, kvp.Value);
        }
    }
}
