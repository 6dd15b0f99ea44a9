/*
 * An NServiceBus event carrying the process, step, machine and action execution ids of a step,
 * plus a worker releasing execution id, the instant of failure, a known error, the action id and
 * the machine acted on behalf of. Every value is set once by the constructor and exposed through
 * get-only properties. Unlike the artifacts event, it carries no task logs and no data bus
 * property.
 */
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;
using NodaTime;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class WorkerReleasingForStepFailedServiceBusEvent :
        IEvent,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Arguments are stored exactly as given, with no null checks or defaults. A caller that
        /// passes null for any of them gets a null property back.
        /// </summary>
        public WorkerReleasingForStepFailedServiceBusEvent(ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            WorkerReleasingExecutionId workerReleasingExecutionId,
            Instant failedAt,
            KnownExecutionErrorDto error,
            ActionExecutionId actionExecutionId,
            string actionId,
            MachineId deploymentTargetOnBehalfOf)
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            WorkerReleasingExecutionId = workerReleasingExecutionId;
            FailedAt = failedAt;
            Error = error;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        }

        public ProcessExecutionId ProcessExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public WorkerReleasingExecutionId WorkerReleasingExecutionId { get; }
        public Instant FailedAt { get; }
        public KnownExecutionErrorDto Error { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public string ActionId { get; }
        public MachineId DeploymentTargetOnBehalfOf { get; }
    }
}
