/*
 * Reply to GetProjectDashboardLiveStatusBffRequest, wrapping a single ProjectLiveStatusResource.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectDashboardLiveStatusBffResponse
{
    // For serialization
    protected GetProjectDashboardLiveStatusBffResponse()
    {
    }

    public GetProjectDashboardLiveStatusBffResponse(ProjectLiveStatusResource projectLiveStatus)
    {
        ProjectLiveStatus = projectLiveStatus;
    }

    /// <summary>
    /// Unlike most contracts here the setter is public, so the value can be replaced after
    /// construction; it must still be non-null to pass Required validation.
    /// </summary>
    [Required]
    public ProjectLiveStatusResource ProjectLiveStatus { get; set; }
}
