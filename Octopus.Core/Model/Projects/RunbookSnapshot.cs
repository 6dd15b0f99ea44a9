using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A runbook frozen for running: its name and, for a runbook kept in Git, the ref and commit it
/// was taken from.
/// </summary>
public class RunbookSnapshot(string id, SpaceId spaceId, ProjectId projectId, string name) : IId
{
    public string Id { get; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; } = projectId;
    public string Name { get; } = name;
    public string? GitRef { get; init; }
    public string RunbookId { get; init; } = string.Empty;
    public RunbookProcessIdentifier? FrozenRunbookProcessId { get; init; }
    public string? FrozenProjectVariableSetId { get; init; }
    public List<LibraryVariableSetSnapshot> LibraryVariableSetSnapshots { get; init; } = [];
    public string? GitCommit { get; init; }
}
