using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks;

/// <summary>A runbook of a project, as the API shows it.</summary>
public class RunbookResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required SpaceId SpaceId { get; init; }
    public required ProjectId ProjectId { get; init; }
}
