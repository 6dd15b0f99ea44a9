/*
 * Describes a staged package for one machine: the deployment targets on it that use the package,
 * extra variables, the action package references involved, and the execution it belongs to. The
 * machine's id and name are carried side by side.
 */
using System.Collections.Generic;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class PackageArtifactSetDataDto
    {
        public PackageArtifactSetDataDto(StagedPackageDto stagedPackage,
            string machineId,
            List<string> deploymentTargetIds,
            Dictionary<string, PropertyValueDto> additionalVariables,
            ActionPackageReferenceNameDto[] actionPackageReferences,
            ModellingExecutionId executionId,
            string machineName)
        {
            StagedPackage = stagedPackage;
            MachineId = machineId;
            DeploymentTargetIds = deploymentTargetIds;
            // This has the same dictionary shape as
            // AcquiredArtifactMapPackageVariableDataDto.AdditionalVariables and is held by
            // reference.
            AdditionalVariables = additionalVariables;
            ActionPackageReferences = actionPackageReferences;
            ExecutionId = executionId;
            MachineName = machineName;
        }
        
        public StagedPackageDto StagedPackage { get; }
        public string MachineId { get; }
        /// <summary>
        /// These ids are plain strings, unlike the typed ExecutionId, and duplicates are not
        /// removed.
        /// </summary>
        public List<string> DeploymentTargetIds { get; }
        public Dictionary<string, PropertyValueDto> AdditionalVariables { get; }
        public ActionPackageReferenceNameDto[] ActionPackageReferences { get; }
        public ModellingExecutionId ExecutionId { get; }
        public string MachineName { get; }
    }
}
