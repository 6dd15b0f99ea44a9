/*
 * Declares a command that carries another command and a delay.
 */
using System;
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

/// <summary>
/// Covariant in TCommand, so a wrapper of a derived command converts upward.
/// </summary>
public interface IDelayedCommand<out TCommand> : ICommand 
    where TCommand : ICommand
{
    public TCommand Command { get; }
    public TimeSpan Delay { get; }
}
