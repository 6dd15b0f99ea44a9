/*
 * Defines two NServiceBus command messages that ask for a worker to be leased from a worker pool.
 * The package variant is keyed by a lease key and two dependency execution ids. The step variant
 * is keyed by machine, worker-leasing and action execution ids. Both are also marked as side
 * effects and expose their process and step execution ids through shared interfaces, so generic
 * code can handle them without knowing the concrete type. Every value is set once in the
 * constructor and read through get-only properties, and neither type holds any logic.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    /// <summary>
    ///     Used when we need to select a Worker for the given machine ahead of the step running.
    /// </summary>
    public class LeasePackageWorkerSideEffect : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        /// <summary>
        /// Stores every argument unchanged with no null checks. The array is kept by reference, so
        /// if the caller later changes that array, the change shows through WorkerIdsAtLeaseCap.
        /// </summary>
        public LeasePackageWorkerSideEffect(
            ProcessExecutionId processExecutionId,
            WorkerPoolId workerPoolId,
            string[] workerIdsAtLeaseCap,
            ServerTaskId serverTaskId,
            StepExecutionId stepExecutionId,
            LeaseKey leaseKey,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId,
            ExecutionsDependencyActionExecutionId executionsDependencyActionExecutionId,
            ExecutionsMachineRequiringPackageExecutionId executionsMachineRequiringPackageExecutionId)
        {
            ProcessExecutionId = processExecutionId;
            WorkerPoolId = workerPoolId;

            ServerTaskId = serverTaskId;
            StepExecutionId = stepExecutionId;
            LeaseKey = leaseKey;

            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;

            TaskLogCorrelationId = taskLogCorrelationId;
            ExecutionsDependencyActionExecutionId = executionsDependencyActionExecutionId;
            ExecutionsMachineRequiringPackageExecutionId = executionsMachineRequiringPackageExecutionId;
            WorkerIdsAtLeaseCap = workerIdsAtLeaseCap;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public WorkerPoolId WorkerPoolId { get; }

        /// <summary>
        /// Held as a plain string array, unlike the tiny-type id properties around it.
        /// </summary>
        public string[] WorkerIdsAtLeaseCap { get; }

        public ServerTaskId ServerTaskId { get; }

        public StepExecutionId StepExecutionId { get; }

        public LeaseKey LeaseKey { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        public CorrelationId TaskLogCorrelationId { get; }
        /// <summary>
        /// These two ids appear only on the package variant. The step variant below carries a
        /// MachineExecutionId and a WorkerLeasingExecutionId instead.
        /// </summary>
        public ExecutionsDependencyActionExecutionId ExecutionsDependencyActionExecutionId { get; }
        public ExecutionsMachineRequiringPackageExecutionId ExecutionsMachineRequiringPackageExecutionId { get; }
    }

    /// <summary>
    ///     Used when we need to select a Worker for the given machine ahead of the step running.
    /// </summary>
    public class LeaseWorkerForStepSideEffect : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Follows the same pattern as the package command, but also implements
        /// ICanHaveMachineExecutionId and identifies the request by a WorkerLeasingExecutionId
        /// rather than a LeaseKey. It carries no list of workers at their lease cap.
        /// </summary>
        public LeaseWorkerForStepSideEffect(
            ProcessExecutionId processExecutionId,
            MachineExecutionId machineExecutionId,
            WorkerLeasingExecutionId workerLeasingExecutionId,
            WorkerPoolId workerPoolId,
            ServerTaskId serverTaskId,
            StepExecutionId stepExecutionId,
            ActionExecutionId actionExecutionId,
            string actionId,
            MachineId deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            WorkerLeasingExecutionId = workerLeasingExecutionId;
            WorkerPoolId = workerPoolId;

            ServerTaskId = serverTaskId;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;

            TaskLogCorrelationId = taskLogCorrelationId;
        }

        public ProcessExecutionId ProcessExecutionId { get; }

        public MachineExecutionId MachineExecutionId { get; }
        public WorkerLeasingExecutionId WorkerLeasingExecutionId { get; }

        public WorkerPoolId WorkerPoolId { get; }

        public ServerTaskId ServerTaskId { get; }

        public StepExecutionId StepExecutionId { get; }

        public ActionExecutionId ActionExecutionId { get; }

        public string ActionId { get; }

        public MachineId DeploymentTargetOnBehalfOf { get; }

        public CorrelationId TaskLogCorrelationId { get; }
    }
}
