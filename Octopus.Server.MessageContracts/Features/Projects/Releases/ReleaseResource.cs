/*
 * A release as messages carry it: its id, version text and project id, each required at
 * initialisation.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public class ReleaseResource
{
    public required ReleaseId Id { get; init; }
    public required string Version { get; init; }
    public required ProjectId ProjectId { get; init; }
}
