/*
 * Holds the fields shared by the deployment and runbook-run commands here: space, project, machine
 * and step selections, variables, priority, freeze names and scheduling options. Derived commands
 * pass space and project to the protected constructor and add their own required fields.
 * Collection properties start as fresh empty instances, so an unset selection reads as empty
 * rather than null. This holds until a caller assigns null through a setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using DebugModeValue = Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    /// <summary>
    /// TCommand is the derived command itself. For example, CreateDeploymentTenantedCommandV1
    /// passes itself and CreateDeploymentTenantedResponseV1, which ties each command to its single
    /// response type.
    /// </summary>
    public abstract class CreateExecutionCommandBaseV1<TCommand, TResponse> : ISpaceScopedCreateCommand, ICommand<TCommand, TResponse> where TCommand : ICommand<TCommand, TResponse> where TResponse : IResponse
    {
        [Optional]
        public ReferenceCollection SpecificMachineNames { get; set; } = new ReferenceCollection();

        [Optional]
        public ReferenceCollection ExcludedMachineNames { get; set; } = new ReferenceCollection();

        [Optional]
        public ReferenceCollection SkipStepNames { get; set; } = new ReferenceCollection();

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "Region" and "region" are the same entry. The
        /// indexer overwrites the first value, and Add throws ArgumentException.
        /// </summary>
        [Optional]
        public Dictionary<string, string> Variables { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each instance gets its own PriorityModeValue built from this string, unless a caller
        /// replaces it.
        /// </summary>
        [Optional]
        public PriorityModeValue Priority { get; set; } = new PriorityModeValue("LifecycleDefault");

        [Optional]
        public ReferenceCollection DeploymentFreezeNames { get; set; } = new ReferenceCollection();
        
        protected CreateExecutionCommandBaseV1()
        {
        }

        /// <summary>
        /// Only stores the three identifiers. Derived constructors set their own fields after this
        /// returns, and the collection properties keep their initializer values.
        /// </summary>
        protected CreateExecutionCommandBaseV1(SpaceIdOrName spaceIdOrName, SpaceId spaceId, ProjectName projectName)
        {
            SpaceIdOrName = spaceIdOrName;
            SpaceId = spaceId;
            ProjectName = projectName;
        }

        /// <summary>
        /// SpaceIdOrName and SpaceId are both required and share one error message, so a failure
        /// message does not say which of the two is missing.
        /// </summary>
        [Required(ErrorMessage = "Please specify the space the project is in.")]
        public SpaceIdOrName SpaceIdOrName { get; set; }
        
        [Required(ErrorMessage = "Please specify the space the project is in.")]
        public SpaceId SpaceId { get; set; }
        
        [Required(ErrorMessage = "Please specify the project for the release to deploy.")]
        public ProjectName ProjectName { get; set; }
        
        [Optional]
        public bool? ForcePackageDownload { get; set; }

        [Optional]
        public bool? UseGuidedFailure { get; set; }
        
        /// <summary>
        /// The alias shortens the qualified name, so the type of this property is written as
        /// DebugModeValue.DebugModeValue.
        /// </summary>
        [Optional]
        public DebugModeValue.DebugModeValue DebugMode { get; set; }
        
        [Optional]
        public DateTimeOffset? RunAt { get; set; }
        
        [Optional]
        public DateTimeOffset? NoRunAfter { get; set; }
        
        [Optional]
        public string? DeploymentFreezeOverrideReason { get; set; }
    }
}
