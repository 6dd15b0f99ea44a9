/*
 * Deployment settings copied from a parent deployment into the child it creates: environment,
 * optional tenant, package and discovery flags, debug mode, target machine filters, guided failure
 * and the deploying user. The constructor has four bool parameters in a row, so a change to
 * argument order silently swaps their meaning. Every property is read-only after construction.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class DeploymentPropagatedParametersDto
    {
        public DeploymentPropagatedParametersDto(
            DeploymentEnvironmentId environmentId,
            TenantId? tenantId,
            bool forcePackageDownload,
            bool forcePackageRedeployment,
            bool failTargetDiscovery,
            DebugModeValue debugMode,
            ReadOnlyReferenceCollection specificMachineIds,
            ReadOnlyReferenceCollection excludedMachineIds,
            bool useGuidedFailure,
            string deployedById)
        {
            EnvironmentId = environmentId;
            // Null when the parent deployment is not tenanted.
            TenantId = tenantId;
            ForcePackageDownload = forcePackageDownload;
            ForcePackageRedeployment = forcePackageRedeployment;
            FailTargetDiscovery = failTargetDiscovery;
            DebugMode = debugMode;
            // Specific and excluded machine ids are separate collections of the same type, so
            // callers must pass them in this order: specific first, excluded second.
            SpecificMachineIds = specificMachineIds;
            ExcludedMachineIds = excludedMachineIds;
            UseGuidedFailure = useGuidedFailure;
            // A plain string id, not a typed identifier.
            DeployedById = deployedById;
        }

        public DeploymentEnvironmentId EnvironmentId { get; }
        public TenantId? TenantId { get; }       
        public bool ForcePackageDownload { get; }
        public bool ForcePackageRedeployment { get; }
        public bool FailTargetDiscovery { get; }
        public DebugModeValue DebugMode { get; }
        public ReadOnlyReferenceCollection SpecificMachineIds { get; }
        public ReadOnlyReferenceCollection ExcludedMachineIds { get; }
        public bool UseGuidedFailure { get; }
        public string DeployedById { get; }
    }
}
