/*
 * Exposes the settings for starting a script: isolation level, an optional mutex name and timeout,
 * bootstrapper arguments, and script files with their content. Only the two mutex members are
 * nullable.
 */
using System;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IHaveStartExecuteScriptCommandData
    {
        ScriptIsolationLevel ScriptIsolationLevel { get; }

        string? IsolationMutexName { get; }

        TimeSpan? IsolationMutexTimeout { get; }
        
        string[] BootstrapperArguments { get; }
        
        ScriptFileWithContent[] ScriptFiles { get; }
    }
}
