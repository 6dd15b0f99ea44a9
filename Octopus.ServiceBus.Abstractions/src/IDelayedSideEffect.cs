namespace Octopus.ServiceBus.Abstractions;

/// <summary>
/// A side effect wrapped with a delay; sent as a delayed command, so the dispatcher unwraps it.
/// </summary>
public interface IDelayedSideEffect : IDelayedCommand;
