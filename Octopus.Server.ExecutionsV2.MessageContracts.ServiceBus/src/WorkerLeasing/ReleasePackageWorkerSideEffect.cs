/*
 * Defines two NServiceBus command messages that ask for a leased worker to be released. The
 * package variant is identified by a discharge execution id, and the step variant by machine,
 * worker-releasing and action execution ids. Both name the worker pool, the worker id and the
 * worker task lease id, and both carry a task log correlation id. Values are set only in the
 * constructors and exposed through get-only properties.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    /// <summary>
    /// The package variant has no step execution id and does not implement IHaveStepExecutionId,
    /// matching the package release events.
    /// </summary>
    public class ReleasePackageWorkerSideEffect : ISideEffect, ICommand, IHaveProcessExecutionId
    {
        public ReleasePackageWorkerSideEffect(ProcessExecutionId processExecutionId,
                                              DischargePackageWorkerExecutionId dischargePackageWorkerExecutionId,
                                              WorkerPoolId workerPoolId,
                                              string workerId,
                                              string workerTaskLeaseId,
                                              CorrelationId taskLogCorrelationId)
        {
            ProcessExecutionId = processExecutionId;
            DischargePackageWorkerExecutionId = dischargePackageWorkerExecutionId;
            WorkerPoolId = workerPoolId;
            WorkerId = workerId;
            // WorkerId and WorkerTaskLeaseId are plain strings, the same type as the fields of
            // those names on the lease success events.
            WorkerTaskLeaseId = workerTaskLeaseId;
            TaskLogCorrelationId = taskLogCorrelationId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public DischargePackageWorkerExecutionId DischargePackageWorkerExecutionId { get; }

        public WorkerPoolId WorkerPoolId { get; }

        public string WorkerId { get; }

        public string WorkerTaskLeaseId { get; }

        public CorrelationId TaskLogCorrelationId { get; }
    }

    /// <summary>
    ///     Used when we need to release a Worker after a step that had a machine dependency.
    /// </summary>
    public class ReleaseWorkerForStepSideEffect : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Unlike the package command, this one also takes a lease name, step and action ids and
        /// the target machine, and it implements ICanHaveMachineExecutionId.
        /// </summary>
        public ReleaseWorkerForStepSideEffect(
            ProcessExecutionId processExecutionId,
            MachineExecutionId machineExecutionId,
            WorkerReleasingExecutionId workerReleasingExecutionId,
            WorkerPoolId workerPoolId,
            string workerId,
            string workerTaskLeaseId,
            string workerTaskLeaseName,
            StepExecutionId stepExecutionId,
            ActionExecutionId actionExecutionId,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            WorkerReleasingExecutionId = workerReleasingExecutionId;
            WorkerPoolId = workerPoolId;
            WorkerId = workerId;
            WorkerTaskLeaseId = workerTaskLeaseId;
            // Stored as given. None of the string arguments is checked for null or empty.
            WorkerTaskLeaseName = workerTaskLeaseName;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;

            TaskLogCorrelationId = taskLogCorrelationId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public WorkerReleasingExecutionId WorkerReleasingExecutionId { get; }

        public WorkerPoolId WorkerPoolId { get; }

        public string WorkerId { get; }

        public string WorkerTaskLeaseId { get; }

        public string WorkerTaskLeaseName { get; }

        public StepExecutionId StepExecutionId { get; }

        public ActionExecutionId ActionExecutionId { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        public CorrelationId TaskLogCorrelationId { get; }
    }
}
