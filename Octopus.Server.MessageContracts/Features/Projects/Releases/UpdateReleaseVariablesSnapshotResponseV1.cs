/*
 * Reply wrapping the ReleaseResource for a release variables-snapshot update.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public record UpdateReleaseVariablesSnapshotResponseV1(ReleaseResource Resource);
