/*
 * Pairs a project group id with the live status of its projects. The projects collection is kept
 * as the caller's reference, not copied.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.ProjectGroups;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The live status of the projects of one project group.</summary>
public class ProjectGroupLiveStatusResource
{
    public ProjectGroupLiveStatusResource(ProjectGroupId projectGroupId, ICollection<ProjectLiveStatusResource> projects)
    {
        ProjectGroupId = projectGroupId;
        Projects = projects;
    }

    [Required] public ProjectGroupId ProjectGroupId { get; private set; }

    [Required] public ICollection<ProjectLiveStatusResource> Projects { get; private set; }
}
