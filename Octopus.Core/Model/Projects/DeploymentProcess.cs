using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A project's deployment process, or the snapshot of it that a release froze (their ids differ).
/// </summary>
public class DeploymentProcess(string id, SpaceId spaceId, ProjectId projectId) : IId<DeploymentProcessIdentifier>, IProcess
{
    public DeploymentProcessIdentifier Id { get; } = new DeploymentProcessDatabaseId(id);
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; } = projectId;
    public List<DeploymentStep> Steps { get; init; } = [];
}
