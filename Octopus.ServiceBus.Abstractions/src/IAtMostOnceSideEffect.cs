namespace Octopus.ServiceBus.Abstractions;

/// <summary>
/// A side effect to be carried out at most once: its sender does not retry it.
/// </summary>
public interface IAtMostOnceSideEffect : ISideEffect;
