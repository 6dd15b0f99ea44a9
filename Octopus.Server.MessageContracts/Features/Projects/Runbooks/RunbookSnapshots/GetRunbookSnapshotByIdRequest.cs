/*
 * Fetches a runbook snapshot by id inside a space; GetRunbookSnapshotByIdResponse answers.
 */
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

public record GetRunbookSnapshotByIdRequest(SpaceId SpaceId, RunbookSnapshotId RunbookSnapshotId) : IRequest<GetRunbookSnapshotByIdRequest, GetRunbookSnapshotByIdResponse>;
