/*
 * Declares what a machine side effect must carry to start a script: execution, process and
 * Calamari ids, the worker, the script collection, the execution phase and a task log correlation
 * id.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IStartScriptSideEffect : IMachineSideEffect
    {
        ScriptExecutionId ScriptExecutionId { get; }
        ProcessExecutionId ProcessExecutionId { get; }
        CalamariExecutionId CalamariExecutionId { get; }
        StartExecution.WorkerDto WorkerDto { get; }
        ScriptCollection Scripts { get; }
        CalamariExecutionPhase CalamariExecutionPhase { get; }
        CorrelationId TaskLogCorrelationId { get; }
    }
}
