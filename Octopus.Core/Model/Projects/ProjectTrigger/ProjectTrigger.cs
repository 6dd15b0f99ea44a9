/*
 * Holds a project trigger's id, space, owning project, name, filter and action. ProjectId can be
 * reassigned from outside, while the other members have private setters. Filter and Action are not
 * constructor parameters and start as null.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Triggers;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects.ProjectTrigger;

/// <summary>A trigger of a project (a schedule or a deployment target event).</summary>
public class ProjectTrigger(string id, SpaceId spaceId, ProjectId projectId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public ProjectId ProjectId { get; set; } = projectId;
    public TriggerFilter Filter { get; private set; } = null!;
    public TriggerAction Action { get; private set; } = null!;
    public string Name { get; private set; } = name;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
