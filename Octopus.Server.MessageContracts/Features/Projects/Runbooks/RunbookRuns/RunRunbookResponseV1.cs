/*
 * Reply to RunRunbookCommandV1, holding the RunbookRunResource of each run started.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public record RunRunbookResponseV1(RunbookRunResource[] RunbookRuns);
