/*
 * Reply to GetRunbookRunByIdRequest, holding the RunbookRunResource found.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public record GetRunbookRunByIdResponse(RunbookRunResource RunbookRun);
