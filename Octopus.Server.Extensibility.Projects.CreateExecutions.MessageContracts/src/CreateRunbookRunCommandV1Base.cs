/*
 * Adds the fields that both runbook-run commands share: runbook name, target environments and
 * tenant selectors, layered on the shared execution base. The public constructor passes space and
 * project up and stores the runbook and the environments. Tenant arrays are set afterwards through
 * their setters, or they keep their empty defaults.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public abstract class CreateRunbookRunCommandV1Base<TCommand, TResponse> : CreateExecutionCommandBaseV1<TCommand, TResponse>
        where TCommand : ICommand<TCommand, TResponse>
        where TResponse : IResponse
    {
        [Optional]
        public TenantName[] Tenants { get; set; } = System.Array.Empty<TenantName>();

        [Optional]
        public TagCanonicalName[] TenantTags { get; set; } = System.Array.Empty<TagCanonicalName>();

        protected CreateRunbookRunCommandV1Base()
        {
        }

        /// <summary>
        /// The constructor is public on an abstract class, so in practice only derived constructors
        /// reach it.
        /// </summary>
        public CreateRunbookRunCommandV1Base(
            SpaceIdOrName spaceIdOrName,
            SpaceId spaceId,
            ProjectName projectName,
            RunbookName runbookName,
            DeploymentEnvironmentName[] environmentNames): base(spaceIdOrName, spaceId, projectName)
        {
            RunbookName = runbookName;
            EnvironmentNames = environmentNames;
        }

        [Required(ErrorMessage = "Please specify the runbook to run.")]
        public RunbookName RunbookName { get; set; }

        /// <summary>
        /// This property has no initializer, so the protected constructor leaves it null and
        /// RequiredAttribute rejects it. An empty array would pass, because the attribute checks
        /// arrays only for null.
        /// </summary>
        [Required(ErrorMessage = "Please specify the deployment environment(s).")]
        public DeploymentEnvironmentName[] EnvironmentNames { get; set; }
    }
}
