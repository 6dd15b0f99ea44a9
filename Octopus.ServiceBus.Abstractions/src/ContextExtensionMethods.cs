/*
 * Sends a command right away through the handler context, with headers that hold the earliest time
 * to process it and a new delayed-message id.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public static class ContextExtensionMethods
{
    public static async Task ProcessAfterDelay(this IMessageProcessingContext context, ICommand command, TimeSpan delay)
    {
        var utcNow = DateTime.UtcNow;
        var sendOptions = new SendOptions();
        var headers = DelayedProcessing.CreateDelayedProcessingMessageHeaders(utcNow, delay);
        sendOptions.SetHeaders(headers);

        await context.Send(command, sendOptions);
    }
}
