using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A runbook's process, or the frozen copy of it that a snapshot or run used.
/// </summary>
public class RunbookProcess(string id, SpaceId spaceId, ProjectId projectId) : IId<RunbookProcessIdentifier>, IProcess
{
    public RunbookProcessIdentifier Id { get; } = new RunbookProcessDatabaseId(id);
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; } = projectId;
    public string RunbookId { get; init; } = string.Empty;
    public List<DeploymentStep> Steps { get; init; } = [];
}
