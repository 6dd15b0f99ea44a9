/*
 * Defines the NServiceBus event that reports leasing a worker for package work failed. It carries
 * the failure time, an error message as a plain string, and the process, step, action and target
 * ids. Unlike the success event, it has no task logs, lease key or dependency execution ids, and
 * all values are read-only after construction.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    [MessageContract]
    public class PackageWorkerLeasingFailedServiceBusEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public PackageWorkerLeasingFailedServiceBusEvent(ProcessExecutionId processExecutionId,
                                                         StepExecutionId stepExecutionId,
                                                         Instant failedAt,
                                                         string errorMessage,
                                                         string actionId,
                                                         MachineId deploymentTargetOnBehalfOf)
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            FailedAt = failedAt;
            // Stored as given, with no null or empty check.
            ErrorMessage = errorMessage;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public StepExecutionId StepExecutionId { get; }

        public Instant FailedAt { get; }

        public string ErrorMessage { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }
    }
}
