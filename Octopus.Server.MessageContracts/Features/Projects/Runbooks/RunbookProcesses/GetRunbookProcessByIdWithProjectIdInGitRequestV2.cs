/*
 * Git counterpart of the database lookup: the same ids plus a Git ref that names where to read the
 * process. It replies with the same GetRunbookProcessByIdResponseV2.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookProcesses;

public record GetRunbookProcessByIdWithProjectIdInGitRequestV2(RunbookProcessId RunbookProcessId, ProjectId ProjectId, SpaceId SpaceId, GitUnknownRef GitRef)
    : IRequest<GetRunbookProcessByIdWithProjectIdInGitRequestV2, GetRunbookProcessByIdResponseV2>;
