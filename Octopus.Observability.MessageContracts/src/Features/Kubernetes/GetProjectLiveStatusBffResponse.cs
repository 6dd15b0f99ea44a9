/*
 * Wraps a project's live status as the answer to GetProjectLiveStatusBffRequest.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetProjectLiveStatusBffResponse
{
    public GetProjectLiveStatusBffResponse(ProjectLiveStatusResource projectLiveStatus)
    {
        ProjectLiveStatus = projectLiveStatus;
    }

    /// <summary>
    /// Required, so validation rejects a null status.
    /// </summary>
    [Required] public ProjectLiveStatusResource ProjectLiveStatus { get; private set; }
}
