/*
 * Looks up a runbook process by id, scoped by project and space, from the database. It shares
 * GetRunbookProcessByIdResponseV2 with the Git variant, so callers handle one reply type.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

public record GetRunbookProcessByIdWithProjectIdInDatabaseRequestV2(RunbookProcessId RunbookProcessId, ProjectId ProjectId, SpaceId SpaceId)
    : IRequest<GetRunbookProcessByIdWithProjectIdInDatabaseRequestV2, GetRunbookProcessByIdResponseV2>;
