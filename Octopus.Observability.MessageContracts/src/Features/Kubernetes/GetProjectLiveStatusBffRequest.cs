/*
 * Asks for a project's live status across its environments and tenants. It names only the space
 * and the project, so no single environment or tenant narrows the answer.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The live status of one project, environment by environment and tenant by tenant.</summary>
[MessageContract]
public class GetProjectLiveStatusBffRequest : IRequest<GetProjectLiveStatusBffRequest, GetProjectLiveStatusBffResponse>
{
    /// <summary>
    /// Both ids are stored as given. They are set once and readable only outside the class.
    /// </summary>
    public GetProjectLiveStatusBffRequest(SpaceId spaceId, ProjectId projectId)
    {
        SpaceId = spaceId;
        ProjectId = projectId;
    }

    [Required] public SpaceId SpaceId { get; private set; }

    [Required] public ProjectId ProjectId { get; private set; }
}
