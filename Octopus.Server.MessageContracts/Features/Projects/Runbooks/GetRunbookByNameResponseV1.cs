/*
 * Reply to GetRunbookByNameRequestV1, holding the matching RunbookResource.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

public record GetRunbookByNameResponseV1(RunbookResource Resource);
