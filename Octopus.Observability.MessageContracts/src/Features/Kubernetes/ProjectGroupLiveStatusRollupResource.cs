/*
 * Pairs a project group id with its projects' rolled-up live status. The caller's collection is
 * stored by reference, so later edits to it appear here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.ProjectGroups;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The rolled-up live status of the projects of one project group.</summary>
public class ProjectGroupLiveStatusRollupResource
{
    public ProjectGroupLiveStatusRollupResource(ProjectGroupId projectGroupId, ICollection<ProjectLiveStatusRollupResource> projects)
    {
        ProjectGroupId = projectGroupId;
        Projects = projects;
    }

    [Required] public ProjectGroupId ProjectGroupId { get; private set; }

    [Required] public ICollection<ProjectLiveStatusRollupResource> Projects { get; private set; }
}
