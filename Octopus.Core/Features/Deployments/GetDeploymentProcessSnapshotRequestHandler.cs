/*
 * Loads a stored deployment process by the id in the request and maps it, including every step,
 * into the resource shape used by messages.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;

namespace Octopus.Core.Features.Deployments;

public class GetDeploymentProcessSnapshotRequestHandler(IReadOnlyDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> processes)
    : IHandleRequest<GetDeploymentProcessSnapshotRequest, GetDeploymentProcessSnapshotResponse>
{
    public async Task<GetDeploymentProcessSnapshotResponse> Handle(GetDeploymentProcessSnapshotRequest request, CancellationToken cancellationToken)
    {
        // The store is keyed by DeploymentProcessIdentifier, so the request's id value is wrapped
        // as a DeploymentProcessDatabaseId for the lookup.
        var process = await processes.GetAsync(new DeploymentProcessDatabaseId(request.DeploymentProcessId.Value), cancellationToken);
        // The stored id is converted back to the message id type. Steps are mapped one by one
        // through ToResource and keep their order.
        return new GetDeploymentProcessSnapshotResponse(new DeploymentProcessResource
        {
            Id = process.Id.Value.ToDeploymentProcessId(),
            ProjectId = process.ProjectId,
            Steps = process.Steps.Select(s => s.ToResource()).ToList()
        });
    }
}
