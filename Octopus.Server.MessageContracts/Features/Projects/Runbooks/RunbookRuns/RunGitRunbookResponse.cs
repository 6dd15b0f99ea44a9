/*
 * Reply to RunGitRunbookCommand, holding the RunbookRunResources of the runs it started.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public record RunGitRunbookResponse(RunbookRunResource[] Resources);
