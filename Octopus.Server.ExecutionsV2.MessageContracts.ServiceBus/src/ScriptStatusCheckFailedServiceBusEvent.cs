/*
 * Carries, as an NServiceBus event, the report that a script status check failed. It holds the
 * chain of execution IDs from the calamari execution up to the process, the known error, the
 * instant it happened and the machine the work ran for. Every value is fixed at construction
 * except the task logs, which stay settable and travel on the data bus rather than in the message
 * body.
 */
using System.Collections.Generic;
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;
using Octopus.Common.MessageContracts.ServiceBus;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ScriptStatusCheckFailedServiceBusEvent(
        CalamariExecutionId calamariExecutionId,
        ScriptExecutionId scriptExecutionId,
        ProcessExecutionId processExecutionId,
        StepExecutionId stepExecutionId,
        MachineExecutionId machineExecutionId,
        ActionExecutionId actionExecutionId,
        CalamariExecutionPhase? calamariExecutionPhase,
        KnownExecutionErrorDto error,
        Instant timestamp,
        string? actionId,
        MachineId deploymentTargetOnBehalfOf,
        List<LogEventDto>? taskLogs,
        CommandContextDto? commandContextUsedInFailedCommand)
        : IEvent, IEventWithTaskLogs, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId, ICanHaveActionExecutionId
    {
        public CalamariExecutionId CalamariExecutionId { get; } = calamariExecutionId;
        public ScriptExecutionId ScriptExecutionId { get; } = scriptExecutionId;
        public ProcessExecutionId ProcessExecutionId { get; } = processExecutionId;
        public StepExecutionId StepExecutionId { get; } = stepExecutionId;
        public MachineExecutionId MachineExecutionId { get; } = machineExecutionId;

        public ActionExecutionId ActionExecutionId { get; } = actionExecutionId;
        public CalamariExecutionPhase? CalamariExecutionPhase { get; } = calamariExecutionPhase;
        public KnownExecutionErrorDto Error { get; } = error;

        public Instant Timestamp { get; } = timestamp;

        public string? ActionId { get; } = actionId;

        public MachineId DeploymentTargetOnBehalfOf { get; } = deploymentTargetOnBehalfOf;
        /// <summary>
        /// Null when no command context is supplied; unlike TaskLogs, it gets no default.
        /// </summary>
        public CommandContextDto? CommandContextUsedInFailedCommand { get; } = commandContextUsedInFailedCommand;

        /// <summary>
        /// A null taskLogs argument becomes an empty list, so handlers can enumerate TaskLogs
        /// without a null check. The property is sent over the NServiceBus data bus, which keeps a
        /// large log payload out of the message itself.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; } = taskLogs ?? [];
    }
}
