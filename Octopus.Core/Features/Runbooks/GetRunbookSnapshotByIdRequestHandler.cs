/*
 * Loads a runbook snapshot by id and maps it to a resource with its id, name and Git reference.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

namespace Octopus.Core.Features.Runbooks;

public class GetRunbookSnapshotByIdRequestHandler(IReadOnlyDocumentStore<RunbookSnapshot, string> snapshots) : IHandleRequest<GetRunbookSnapshotByIdRequest, GetRunbookSnapshotByIdResponse>
{
    public async Task<GetRunbookSnapshotByIdResponse> Handle(GetRunbookSnapshotByIdRequest request, CancellationToken cancellationToken)
    {
        var snapshot = await snapshots.GetAsync(request.RunbookSnapshotId.Value, cancellationToken);
        // A snapshot with no Git ref gets a null Git reference even if it has a commit. When there
        // is a ref, the ref and the commit are copied together.
        return new GetRunbookSnapshotByIdResponse(new RunbookSnapshotResource
        {
            Id = snapshot.Id.ToRunbookSnapshotId(),
            Name = snapshot.Name,
            GitReference = snapshot.GitRef is null ? null : new GitReferenceResource { GitRef = snapshot.GitRef, GitCommit = snapshot.GitCommit }
        });
    }
}
