/*
 * Defines the NServiceBus event that reports leasing a worker for a step failed. It is identified
 * by process, step, machine, worker-leasing and action execution ids. It carries the failure time,
 * a known execution error, the action id and the target. It has no task logs, and all its
 * properties are read-only after construction.
 */
using NodaTime;
using NServiceBus;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class WorkerLeasingFailedForStepServiceBusEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        public WorkerLeasingFailedForStepServiceBusEvent(ProcessExecutionId processExecutionId,
                                                         StepExecutionId stepExecutionId,
                                                         MachineExecutionId machineExecutionId,
                                                         WorkerLeasingExecutionId workerLeasingExecutionId,
                                                         Instant failedAt,
                                                         KnownExecutionErrorDto error,
                                                         ActionExecutionId actionExecutionId,
                                                         string actionId,
                                                         MachineId deploymentTargetOnBehalfOf)
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            // This is the same id type used on LeaseWorkerForStepSideEffect and on the leasing
            // success event, so all three messages share one id type for the leasing execution.
            WorkerLeasingExecutionId = workerLeasingExecutionId;
            FailedAt = failedAt;
            // Carried as a KnownExecutionErrorDto, whereas the package leasing failure event
            // carries only a string message.
            Error = error;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public WorkerLeasingExecutionId WorkerLeasingExecutionId { get; }

        public Instant FailedAt { get; }

        public KnownExecutionErrorDto Error { get; }

        public ActionExecutionId ActionExecutionId { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }
    }
}
