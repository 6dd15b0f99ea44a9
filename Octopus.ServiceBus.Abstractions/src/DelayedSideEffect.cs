/*
 * Pairs a side effect with a delay that is not negative, and exposes the side effect as its
 * command.
 */
using NServiceBus;
using Octopus.ServiceBus.Abstractions.Exceptions;

namespace Octopus.ServiceBus.Abstractions;

public class DelayedSideEffect : IDelayedSideEffect
{
    public DelayedSideEffect(ISideEffect command, TimeSpan delay)
    {
        // Zero is accepted. Any negative span throws ServiceBusDomainException before anything is
        // stored.
        if (delay < TimeSpan.Zero)
        {
            throw new ServiceBusDomainException("Delay has to be zero or a positive time span");
        }

        Command = command;
        Delay = delay;
    }

    public ICommand Command { get; }

    public TimeSpan Delay { get; }
}
