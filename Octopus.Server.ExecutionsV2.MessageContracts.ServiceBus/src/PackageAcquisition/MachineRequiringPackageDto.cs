/*
 * Names the machine a package must reach and the deployment targets on whose behalf it is needed.
 */
using System.Diagnostics.CodeAnalysis;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class MachineRequiringPackageDto
    {
        public MachineRequiringPackageDto(ExecutionsMachineDto destinationMachine,
            ExecutionsDeploymentTargetDto[] inContextOf)
        {
            DestinationMachine = destinationMachine;
            InContextOf = inContextOf;
        }
        
        public ExecutionsMachineDto DestinationMachine { get; }
        /// <summary>
        /// Because this is an array, one destination machine can serve several deployment targets.
        /// An empty array or null is not rejected here.
        /// </summary>
        public ExecutionsDeploymentTargetDto[] InContextOf { get; }
    }
}
