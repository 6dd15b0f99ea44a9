/*
 * Fetches one runbook run by its id inside a space; GetRunbookRunByIdResponse answers.
 */
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public record GetRunbookRunByIdRequest(SpaceId SpaceId, RunbookRunId RunbookRunId) : IRequest<GetRunbookRunByIdRequest, GetRunbookRunByIdResponse>;
