/*
 * Requests a run of a runbook in a project across one or more environments. Everything except the
 * optional Snapshot comes from CreateRunbookRunCommandV1Base and the shared execution base. It is
 * paired with CreateRunbookRunResponseV1 and uses the same Experimental marker and Description
 * constant as the Git variant.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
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
    [Description(CommandDescription)]
    [Experimental]
    public class CreateRunbookRunCommandV1 : CreateRunbookRunCommandV1Base<CreateRunbookRunCommandV1, CreateRunbookRunResponseV1>
    {
        public const string CommandDescription = "Create a new runbook run";
        
        protected CreateRunbookRunCommandV1()
        {
        }

        /// <summary>
        /// Adds nothing of its own. It forwards all five arguments to the base, which stores the
        /// runbook and the environments.
        /// </summary>
        public CreateRunbookRunCommandV1(
            SpaceIdOrName spaceIdOrName,
            SpaceId spaceId,
            ProjectName projectName,
            RunbookName runbookName,
            DeploymentEnvironmentName[] environmentNames): base(spaceIdOrName, spaceId, projectName, runbookName, environmentNames)
        {
        }
        
        /// <summary>
        /// The property is nullable and has no initializer, so it stays null unless a caller sets
        /// it.
        /// </summary>
        [Optional] public string? Snapshot { get; set; }
    }
}
