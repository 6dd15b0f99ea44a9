/*
 * An NServiceBus event that carries the ids of a script execution and its enclosing process, step,
 * machine, action and Calamari execution, together with an optional phase, a timestamp, an action
 * id, a target machine, task logs and a command context for the next command. The constructor sets
 * every value. TaskLogs alone keeps a public setter and is marked for the NServiceBus data bus.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using NodaTime;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TentacleArtifactCollection
{
    [MessageContract]
    public class ArtifactsCollectedServiceBusEvent :
        IEvent,
        IEventWithTaskLogs,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId,
        ICanHaveActionExecutionId
    {
        /// <summary>
        /// Every argument is stored as given and none is checked. A null calamariExecutionPhase
        /// simply means the event records no phase.
        /// </summary>
        public ArtifactsCollectedServiceBusEvent(ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            CalamariExecutionPhase? calamariExecutionPhase,
            Instant timestamp,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            List<LogEventDto> taskLogs,
            CommandContextDto contextForNextCommand)
        {
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            CalamariExecutionId = calamariExecutionId;
            CalamariExecutionPhase = calamariExecutionPhase;
            Timestamp = timestamp;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            ContextForNextCommand = contextForNextCommand;
            // A null taskLogs becomes an empty list, so TaskLogs is non-null right after
            // construction. A non-null list is kept as the same instance, so later changes the
            // caller makes to it show up in the event.
            TaskLogs = taskLogs ?? new List<LogEventDto>();
        }

        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public CalamariExecutionId CalamariExecutionId { get; }
        public CalamariExecutionPhase? CalamariExecutionPhase { get; }
        public Instant Timestamp { get; }

        public string ActionId { get; }
        
        public MachineId DeploymentTargetOnBehalfOf { get; }

        public CommandContextDto ContextForNextCommand { get; }

        /// <summary>
        /// The NServiceBus data bus sends this property's contents outside the message body.
        /// </summary>
        [DataBusProperty]
        public List<LogEventDto> TaskLogs { get; set; }
    }
}
