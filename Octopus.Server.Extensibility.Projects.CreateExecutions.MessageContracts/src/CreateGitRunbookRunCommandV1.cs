/*
 * Requests a run of a runbook picked out by a Git ref. It reuses the runbook base for the runbook,
 * the environments, the tenants and the shared execution options. It adds the ref and optional
 * package and Git resource selections, is paired with CreateGitRunbookRunResponseV1 and is marked
 * Experimental.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    /// <summary>
    /// CommandDescription is a const because attribute arguments must be compile-time constants.
    /// </summary>
    [Description(CommandDescription)]
    [Experimental]
    public class CreateGitRunbookRunCommandV1 : CreateRunbookRunCommandV1Base<CreateGitRunbookRunCommandV1, CreateGitRunbookRunResponseV1>
    {
        public const string CommandDescription = "Create a new runbook run for a runbook stored in Git";
        
        protected CreateGitRunbookRunCommandV1()
        {
        }

        public CreateGitRunbookRunCommandV1(
            SpaceIdOrName spaceIdOrName,
            SpaceId spaceId,
            ProjectName projectName,
            RunbookName runbookName,
            DeploymentEnvironmentName[] environmentNames,
            GitUnknownRef gitRef) : base(spaceIdOrName, spaceId, projectName, runbookName, environmentNames)
        {
            GitRef = gitRef;
        }
        
        /// <summary>
        /// Only the public constructor sets it. A command made through the protected constructor
        /// has a null ref until the setter is used.
        /// </summary>
        [Required] public GitUnknownRef GitRef { get; set; }
        
        [Optional] public string? PackageVersion { get; set; }

        /// <summary>
        /// Unlike the base's collections, Packages and GitResources have no initializer and stay
        /// null when unset, so readers must handle null as well as empty.
        /// </summary>
        [Optional] public ReferenceCollection? Packages { get; set; }
        
        [Optional] public ReferenceCollection? GitResources { get; set; }
    }
}
