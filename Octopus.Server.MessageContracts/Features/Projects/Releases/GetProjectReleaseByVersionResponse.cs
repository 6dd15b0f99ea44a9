/*
 * Reply to the by-version release lookup, holding the ReleaseResource found.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public record GetProjectReleaseByVersionResponse(ReleaseResource Resource);
