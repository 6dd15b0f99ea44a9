/*
 * Pairs a project id with the source types of its live status and its status for each environment.
 * Both collections are held as the references passed in.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The live status of a project, environment by environment.</summary>
public class ProjectLiveStatusResource
{
    /// <summary>
    /// The full constructor. The shorter one delegates here with a fresh empty list, so
    /// LiveStatusSourceTypes is non-null on that path.
    /// </summary>
    public ProjectLiveStatusResource(ProjectId projectId, ICollection<ResourceSourceType> liveStatusSourceTypes, ICollection<EnvironmentLiveStatusResource> environments)
    {
        ProjectId = projectId;
        LiveStatusSourceTypes = liveStatusSourceTypes;
        Environments = environments;
    }

    /// <summary>A project's live status without its source types (the project page's).</summary>
    public ProjectLiveStatusResource(ProjectId projectId, ICollection<EnvironmentLiveStatusResource> environments)
        : this(projectId, new List<ResourceSourceType>(), environments)
    {
    }

    [Required] public ProjectId ProjectId { get; private set; }

    [Required] public ICollection<ResourceSourceType> LiveStatusSourceTypes { get; private set; }

    [Required] public ICollection<EnvironmentLiveStatusResource> Environments { get; private set; }
}
