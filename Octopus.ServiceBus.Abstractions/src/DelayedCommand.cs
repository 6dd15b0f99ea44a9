/*
 * Pairs a command with a delay. NServiceBusDispatcher.SendCommand unwraps it into NServiceBus
 * delayed delivery.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public class DelayedCommand : IDelayedCommand
{
    public DelayedCommand(ICommand command, TimeSpan delay)
    {
        Command = command;
        Delay = delay;
    }

    public ICommand Command { get; }

    public TimeSpan Delay { get; }
}
