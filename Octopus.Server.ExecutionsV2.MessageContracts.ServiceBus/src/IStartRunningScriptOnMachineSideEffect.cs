using System;
using ScriptFileSpec = Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    /// <summary>
    /// Adds Tentacle script isolation settings and bootstrapper arguments to a script start aimed
    /// at one machine.
    /// </summary>
    public interface IStartRunningScriptOnMachineSideEffect : IStartRunningScriptSideEffect, IStartScriptSideEffect, IMachineSideEffect
    {
        Tentacle.Contracts.ScriptIsolationLevel ScriptIsolationLevel { get; }
        /// <summary>
        /// Mutex name and timeout may be null, which leaves the isolation defaults in place.
        /// </summary>
        string? IsolationMutexName { get; }
        TimeSpan? IsolationMutexTimeout { get; }
        string[] BootstrapperArguments { get; }

        /// <summary>
        /// When starting a script, we sometimes need to also write some additional files out to the tentacle before starting the script. 
        /// eg we copy some python snippets out to a file before executing a python script 
        ///
        /// These get written to the transfer path of the calamari/tentacle 
        /// </summary>
        ScriptFileSpec.ScriptFileWithContent[] ScriptFiles { get; }
    }
}
