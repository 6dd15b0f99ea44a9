/*
 * Extends the machine side effect with what starting a script needs: script and process execution
 * ids, a worker, a script collection, and a task log correlation id. The Calamari execution id and
 * the phase are nullable, so they can be left unset.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IStartScriptOnTentacleSideEffect : IMachineSideEffect
    {
        ScriptExecutionId ScriptExecutionId { get; }
        ProcessExecutionId ProcessExecutionId { get; }
        CalamariExecutionId? CalamariExecutionId { get; }
        WorkerDto WorkerDto { get; }
        ScriptCollection Scripts { get; }
        CalamariExecutionPhase? CalamariExecutionPhase { get; }
        CorrelationId TaskLogCorrelationId { get; }
    }
}
