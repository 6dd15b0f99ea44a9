/*
 * Carries a worker machine's data in a message. The constructor passes the fourteen shared machine
 * values to ExecutionsMachineDto and keeps the dynamic-worker flag and the set of pool ids in
 * get-only properties.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

using Octopus.Versioning.Semver;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    /// <summary>
    /// A worker machine. Workers carry pool membership instead of the deployment-target data such
    /// as roles and tenants.
    /// </summary>
    public class ExecutionsWorkerDto : ExecutionsMachineDto
    {
        /// <summary>
        /// No argument is checked. A null workerPoolIds is stored as null, and an empty set is kept
        /// as an empty set.
        /// </summary>
        public ExecutionsWorkerDto(string id, 
            string name,
            EndpointDto endpointDto,
            SemanticVersion semanticVersion,
            bool isInProcess,
            bool isDisabled,
            ExecutionsMachineStatus? healthStatus,
            DateTimeOffset? healthLastChecked,
            ExecutionsMachinePolicyId machinePolicyId, 
            string slug, 
            bool? isRunningInContainer,
            string operatingSystem, 
            string architecture,
            MachinePrecheckDto precheck,
            bool isDynamicWorker,
            HashSet<ExecutionsWorkerPoolId> workerPoolIds
            )
            : base(id,
                name,
                endpointDto,
                semanticVersion,
                isInProcess,
                isDisabled,
                healthStatus,
                healthLastChecked,
                machinePolicyId,
                slug,
                isRunningInContainer,
                operatingSystem,
                architecture,
                precheck)
        {
            IsDynamicWorker = isDynamicWorker;
            // The caller's HashSet itself is kept, not a copy. Because HashSet is mutable, anyone
            // holding either reference can still add or remove pool ids after construction, even
            // though the property has no setter.
            WorkerPoolIds = workerPoolIds;
        }
        
        public bool IsDynamicWorker { get; }
        /// <summary>
        /// A HashSet, so the same pool can never be listed twice.
        /// </summary>
        public HashSet<ExecutionsWorkerPoolId> WorkerPoolIds { get; }
    }
}
