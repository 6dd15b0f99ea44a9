/*
 * Records a runbook snapshot: the frozen runbook process, project variable set and library
 * variable set snapshots it uses, the package version chosen for each action, and when it was
 * assembled. GitRef and GitCommit are fixed at creation, while RunbookId and the frozen ids can be
 * changed later. SpaceId and Name have no setter at all, so they keep their constructor values.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A runbook frozen for running: its name and, for a runbook kept in Git, the ref and commit it
/// was taken from.
/// </summary>
public class RunbookSnapshot(string id, SpaceId spaceId, ProjectId projectId, string name) : IId, ISnapshot
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; } = spaceId;
    public ProjectId ProjectId { get; set; } = projectId;
    public DateTimeOffset Assembled { get; set; }
    public string Name { get; } = name;
    public string? GitRef { get; init; }
    public string RunbookId { get; set; } = string.Empty;
    public RunbookProcessIdentifier? FrozenRunbookProcessId { get; set; }
    public string? FrozenProjectVariableSetId { get; set; }
    public List<LibraryVariableSetSnapshot> LibraryVariableSetSnapshots { get; set; } = [];
    public List<PackageStepVersion> SelectedPackages { get; init; } = [];
    public string? GitCommit { get; init; }

    public void ChangeRunbookId(string runbookId) => RunbookId = runbookId;
    public void ChangeFrozenRunbookProcessId(RunbookProcessIdentifier? id) => FrozenRunbookProcessId = id;
    public void ChangeFrozenProjectVariableSetId(string? id) => FrozenProjectVariableSetId = id;
}
