/*
 * A command that wraps another command plus a delivery delay.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public interface IDelayedCommand : ICommand
{
    ICommand Command { get; }
    TimeSpan Delay { get; }
}
