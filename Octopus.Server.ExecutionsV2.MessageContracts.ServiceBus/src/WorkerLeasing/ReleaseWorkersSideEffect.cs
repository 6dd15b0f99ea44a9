using NServiceBus;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    /// <summary>
    /// Asks for the worker leased for a step action to be released; the lease is identified by
    /// WorkerTaskLeaseId.
    /// </summary>
    public class ReleaseWorkersSideEffect : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        public ReleaseWorkersSideEffect(
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            WorkerPoolId workerPoolId,
            string workerId,
            string workerTaskLeaseId,
            string actionId,
            MachineId? deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId)
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            WorkerPoolId = workerPoolId;
            WorkerId = workerId;
            WorkerTaskLeaseId = workerTaskLeaseId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            TaskLogCorrelationId = taskLogCorrelationId;
        }

        /// <summary>
        /// This ProcessExecutionId may not have the correct ProcessExecutionResourceId due to the ProcessExecutionResourceId being ignored by the serializer
        /// </summary>
        public ProcessExecutionId ProcessExecutionId { get; }

        /// <summary>
        /// Settable, unlike the other identifiers, so it can be assigned after construction.
        /// </summary>
        public StepExecutionId StepExecutionId { get; set; }

        /// <summary>
        /// This is not needed for anything right now but in the future it might be required to know if we need to release a worker that was leased from a pool or a machine
        /// </summary>
        public WorkerPoolId WorkerPoolId { get; }

        /// <summary>
        /// These might not be needed but for completeness we should keep them
        /// </summary>
        public string WorkerId { get; }

        /// <summary>
        /// Identifies which lease to end; the value matches WorkerTaskLeaseId from the leased
        /// event.
        /// </summary>
        public string WorkerTaskLeaseId { get; }
        public string ActionId { get; }
        /// <summary>
        /// Null when the worker was not leased on behalf of a deployment target.
        /// </summary>
        public MachineId? DeploymentTargetOnBehalfOf { get; }
        public CorrelationId TaskLogCorrelationId { get; }
    }
}
