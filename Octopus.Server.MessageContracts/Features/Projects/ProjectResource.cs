/*
 * Id and Name are plain strings while SpaceId is typed; initializers must set all three.
 */
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>A project, as the API shows it.</summary>
public class ProjectResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required SpaceId SpaceId { get; init; }
    /// <summary>
    /// Null when not given; a GitPersistenceSettingsResource here carries the Git conversion state.
    /// </summary>
    public PersistenceSettingsResource? PersistenceSettings { get; init; }
}
