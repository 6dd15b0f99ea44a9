/*
 * Sends a command with options. NServiceBusDispatcher.SendCommand sends through it.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public interface ICommandSender
{
    Task Send(ICommand command, SendOptions options, CancellationToken cancellationToken);
}
