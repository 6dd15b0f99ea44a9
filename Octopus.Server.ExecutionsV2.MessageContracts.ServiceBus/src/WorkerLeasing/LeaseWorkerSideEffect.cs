/*
 * Side effect message naming a worker pool to lease a worker from for one step of a process
 * execution. It carries the server task, step and action ids, a lease key, the ids of workers at
 * their lease cap, an optional deployment target acted on behalf of, and the task log correlation
 * id. Every property is read-only after construction.
 */
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.WorkerPools;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    public class LeaseWorkerSideEffect : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId
    {
        /// <summary>
        /// This ProcessExecutionId may not have the correct ProcessExecutionResourceId due to the ProcessExecutionResourceId
        /// being ignored by the serializer
        /// </summary>
        public ProcessExecutionId ProcessExecutionId { get; }
        public WorkerPoolId WorkerPoolId { get; }
        public string[] WorkerIdsAtLeaseCap { get; }
        public ServerTaskId ServerTaskId { get; }
        public StepExecutionId StepExecutionId { get; }
        public LeaseKey LeaseKey { get; }
        public string ActionId { get; }
        /// <summary>
        /// Nullable; null means no deployment target was supplied.
        /// </summary>
        public MachineId? DeploymentTargetOnBehalfOf { get; }
        public CorrelationId TaskLogCorrelationId { get; }


        /// <summary>
        /// No validation or null checks are made; each argument is stored as passed, and the
        /// WorkerIdsAtLeaseCap array is kept by reference rather than copied, so later changes to
        /// the caller's array show through this property.
        /// </summary>
        public LeaseWorkerSideEffect(
            ProcessExecutionId processExecutionId,
            WorkerPoolId workerPoolId,
            string[] workerIdsAtLeaseCap,
            ServerTaskId serverTaskId,
            StepExecutionId stepExecutionId,
            LeaseKey leaseKey,
            string actionId,
            MachineId? deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId)
        {
            ProcessExecutionId = processExecutionId;
            WorkerPoolId = workerPoolId;
            ServerTaskId = serverTaskId;
            StepExecutionId = stepExecutionId;
            LeaseKey = leaseKey;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            TaskLogCorrelationId = taskLogCorrelationId;
            WorkerIdsAtLeaseCap = workerIdsAtLeaseCap;
        }
    }
}
