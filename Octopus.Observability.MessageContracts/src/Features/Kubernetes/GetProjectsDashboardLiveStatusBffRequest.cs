/*
 * Request for live status across a space's projects, paired through IRequest with
 * GetProjectsDashboardLiveStatusBffResponse as its reply type.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectsDashboardLiveStatusBffRequest : IRequest<GetProjectsDashboardLiveStatusBffRequest, GetProjectsDashboardLiveStatusBffResponse>
{
    /// <summary>
    /// There is no parameterless constructor, so every instance is built with a space id; the name
    /// text may be null.
    /// </summary>
    public GetProjectsDashboardLiveStatusBffRequest(SpaceId spaceId, string? projectOrGroupPartialName)
    {
        SpaceId = spaceId;
        ProjectOrGroupPartialName = projectOrGroupPartialName;
    }

    /// <summary>
    /// The id of the space to query
    /// </summary>
    [Required]
    public SpaceId SpaceId { get; private set; }
    
    /// <summary>
    /// Nullable and settable after construction; null means no name text was supplied.
    /// </summary>
    [Optional]
    public string? ProjectOrGroupPartialName { get; set; }
}
