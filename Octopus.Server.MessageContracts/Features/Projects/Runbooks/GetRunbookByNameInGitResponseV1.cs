/*
 * Reply to GetRunbookByNameInGitRequestV1, wrapping the RunbookResource it found.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

public record GetRunbookByNameInGitResponseV1(RunbookResource Resource);
