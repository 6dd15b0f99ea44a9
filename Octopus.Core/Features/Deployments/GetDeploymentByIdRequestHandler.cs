/*
 * Fetches one stored deployment by its typed id and returns a reduced resource view of it.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Features.Deployments;

/// <summary>
/// Answers read-only requests and keeps no state beyond the injected store.
/// </summary>
public class GetDeploymentByIdRequestHandler(IReadOnlyDocumentStore<Deployment, DeploymentId> deployments) : IHandleRequest<GetDeploymentByIdRequest, GetDeploymentByIdResponse>
{
    public async Task<GetDeploymentByIdResponse> Handle(GetDeploymentByIdRequest request, CancellationToken cancellationToken)
    {
        var deployment = await deployments.GetAsync(request.DeploymentId, cancellationToken);
        // SpaceId is copied from the request rather than the stored deployment. TaskId and
        // UseGuidedFailure are left unset here.
        return new GetDeploymentByIdResponse(new DeploymentResource
        {
            Id = deployment.Id,
            SpaceId = request.SpaceId,
            ProjectId = deployment.ProjectId,
            DeploymentProcessId = deployment.DeploymentProcessId
        });
    }
}
