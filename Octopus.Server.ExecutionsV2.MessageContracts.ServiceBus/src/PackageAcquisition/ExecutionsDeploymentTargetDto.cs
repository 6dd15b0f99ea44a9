/*
 * Carries a deployment target's data in a message. The constructor passes the fourteen shared
 * machine values, in order, to ExecutionsMachineDto and keeps the five reference collections and
 * the tenanted mode in get-only properties. Nothing here validates, copies or defaults its input,
 * so a null or empty collection is exposed exactly as it was passed. Values can only be set
 * through the constructor.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.DeploymentTargetTag;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Versioning.Semver;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    /// <summary>
    /// A machine that deployments target. It adds roles, environments, tenants and tags to the
    /// shared machine data.
    /// </summary>
    public class ExecutionsDeploymentTargetDto : ExecutionsMachineDto
    {
        /// <summary>
        /// Roles and tenantTags are both plain ReferenceCollection parameters, so passing them in
        /// swapped order still compiles and silently mixes roles with tenant tags. The three typed
        /// collections cannot be swapped that way, because their id types differ.
        /// </summary>
        public ExecutionsDeploymentTargetDto(string id,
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
            ReferenceCollection roles,
            ReferenceCollection<DeploymentEnvironmentId> environmentIds,
            ReferenceCollection tenantTags,
            ReferenceCollection<DeploymentTargetTagId> targetTagIds,
            ReferenceCollection<TenantId> tenantIds,
            ExecutionsTenantedDeploymentMode tenantedDeploymentMode)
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
            // Each assignment keeps the caller's object rather than a copy, so the property and
            // the caller share one collection instance.
            Roles = roles;
            EnvironmentIds = environmentIds;
            TenantTags = tenantTags;
            TargetTagIds = targetTagIds;
            TenantIds = tenantIds;
            TenantedDeploymentMode = tenantedDeploymentMode;
        }
        
        /// <summary>
        /// Only EnvironmentIds, TargetTagIds and TenantIds are typed by id kind. Roles and
        /// TenantTags hold untyped references, so the compiler does not check what kind of values
        /// they contain.
        /// </summary>
        public ReferenceCollection Roles { get; }
        public ReferenceCollection<DeploymentEnvironmentId> EnvironmentIds { get; }
        public ReferenceCollection TenantTags { get; }
        public ReferenceCollection<DeploymentTargetTagId> TargetTagIds { get; }
        public ReferenceCollection<TenantId> TenantIds { get; }
        /// <summary>
        /// Tells how this target takes part in tenanted deployments.
        /// </summary>
        public ExecutionsTenantedDeploymentMode TenantedDeploymentMode { get; }
    }
}
