/*
 * Pairs a project id with its rolled-up live status for each environment. The environments
 * collection is stored as the same reference the caller passed.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The rolled-up live status of a project, environment by environment.</summary>
public class ProjectLiveStatusRollupResource
{
    public ProjectLiveStatusRollupResource(ProjectId projectId, ICollection<EnvironmentLiveStatusRollupResource> environments)
    {
        ProjectId = projectId;
        Environments = environments;
    }

    [Required] public ProjectId ProjectId { get; private set; }

    [Required] public ICollection<EnvironmentLiveStatusRollupResource> Environments { get; private set; }
}
