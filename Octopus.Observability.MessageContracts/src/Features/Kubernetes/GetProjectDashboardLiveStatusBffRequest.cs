/*
 * Request contract for one project's dashboard live status; the IRequest generic arguments pair it
 * with GetProjectDashboardLiveStatusBffResponse as its reply type.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectDashboardLiveStatusBffRequest : IRequest<GetProjectDashboardLiveStatusBffRequest, GetProjectDashboardLiveStatusBffResponse>
{
    // For serialization
    protected GetProjectDashboardLiveStatusBffRequest()
    {
    }

    /// <summary>
    /// The setters are private, so this constructor is the only way to give both ids values.
    /// </summary>
    public GetProjectDashboardLiveStatusBffRequest(SpaceId spaceId, ProjectId projectId)
    {
        SpaceId = spaceId;
        ProjectId = projectId;
    }

    /// <summary>
    /// The id of the space to query
    /// </summary>
    [Required]
    public SpaceId SpaceId { get; private set; }
    
    /// <summary>
    /// Required, so DataAnnotations validation rejects a request whose ProjectId is null.
    /// </summary>
    [Required]
    public ProjectId ProjectId { get; private set; }
}
