using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The live status of a project, environment by environment.</summary>
public class ProjectLiveStatusResource
{
    public ProjectLiveStatusResource(ProjectId projectId, ICollection<ResourceSourceType> liveStatusSourceTypes, ICollection<EnvironmentLiveStatusResource> environments)
    {
        ProjectId = projectId;
        LiveStatusSourceTypes = liveStatusSourceTypes;
        Environments = environments;
    }

    [Required] public ProjectId ProjectId { get; private set; }

    [Required] public ICollection<ResourceSourceType> LiveStatusSourceTypes { get; private set; }

    [Required] public ICollection<EnvironmentLiveStatusResource> Environments { get; private set; }
}
