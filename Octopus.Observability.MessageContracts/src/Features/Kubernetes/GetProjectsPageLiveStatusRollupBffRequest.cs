using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>The live status of the projects page: the space's projects by group, narrowed by a partial project or group name.</summary>
[MessageContract]
public class GetProjectsPageLiveStatusRollupBffRequest : IRequest<GetProjectsPageLiveStatusRollupBffRequest, GetProjectsPageLiveStatusRollupBffResponse>
{
    public GetProjectsPageLiveStatusRollupBffRequest(SpaceId spaceId, string? projectOrGroupPartialName)
    {
        SpaceId = spaceId;
        ProjectOrGroupPartialName = projectOrGroupPartialName;
    }

    [Required] public SpaceId SpaceId { get; private set; }

    [Optional] public string? ProjectOrGroupPartialName { get; set; }
}
