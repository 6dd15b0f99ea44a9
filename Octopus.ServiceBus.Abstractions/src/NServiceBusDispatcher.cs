/*
 * Publishes events and sends commands inside a SQL transaction owned by the caller, so the
 * outgoing message commits or rolls back with that transaction. Delayed command wrappers are
 * unwrapped into NServiceBus delayed delivery.
 */
using Microsoft.Data.SqlClient;
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public static class NServiceBusDispatcher
{
    public static async Task PublishEvent(IEvent fact, SqlTransaction transaction, IEventPublisher publisher, CancellationToken cancellationToken)
    {
        var publishOptions = new PublishOptions();
        publishOptions.UseCustomSqlTransaction(transaction);

        await publisher.Publish(fact, publishOptions, cancellationToken);
    }

    public static async Task SendCommand(ICommand command, SqlTransaction transaction, ICommandSender commandSender, CancellationToken cancellationToken)
    {
        var sendOptions = new SendOptions();
        sendOptions.UseCustomSqlTransaction(transaction);
        // The receiver starts a new trace instead of continuing the sender's trace.
        sendOptions.StartNewTraceOnReceive();

        var unwrappedCommand = UnwrappedIfDelayedCommand(command, sendOptions);

        await commandSender.Send(unwrappedCommand, sendOptions, cancellationToken);
    }

    /// <summary>
    /// Returns plain commands unchanged. For a wrapper with a 30-second delay, it sets delivery 30
    /// seconds later on the shared options and returns the inner command.
    /// </summary>
    static ICommand UnwrappedIfDelayedCommand(ICommand command, SendOptions sendOptions)
    {
        if (command is not IDelayedCommand delayedSideEffect)
        {
            return command;
        }

        sendOptions.DelayDeliveryWith(delayedSideEffect.Delay);

        return delayedSideEffect.Command;
    }
}
