using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

/// <summary>
/// A command sent to carry out an effect outside the sender's own state.
/// </summary>
public interface ISideEffect : ICommand;
