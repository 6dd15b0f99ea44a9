using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

/// <summary>A side effect that starts a script running.</summary>
public interface IStartRunningScriptSideEffect : ISideEffect;
