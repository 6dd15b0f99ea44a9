/*
 * NServiceBus event raised when an attempt to cancel a script fails. It carries the Calamari,
 * script, process, step, machine and action execution ids, an optional phase, a known execution
 * error, the timestamp, the action id and the target machine acted for. Unlike the attempted
 * events, it has no process state, exit code, output or logs, and it does not implement
 * IEventWithTaskLogs. Every value is read-only after construction.
 */
using NodaTime;
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ScriptCancellationFailedServiceBusEvent(
        CalamariExecutionId calamariExecutionId,
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionPhase? calamariExecutionPhase,
        KnownExecutionErrorDto error,
        Instant timestamp,
        string actionId,
        MachineId deploymentTargetOnBehalfOf) :
        IEvent, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
    {
        public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public StepExecutionId StepExecutionId { get; } = stepExecutionId;
        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;
        public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;
        /// <summary>
        /// Null when no phase is given; this matches the nullable phase on the V2 attempted event.
        /// </summary>
        public CalamariExecutionPhase? CalamariExecutionPhase { get; } = calamariExecutionPhase;
        public KnownExecutionErrorDto Error { get; } = error;
        public Instant Timestamp { get; } = timestamp;
        public string ActionId { get; } = actionId;
        public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
    }
}
