/*
 * Holds a runbook's record: the project and space it belongs to, its name and slug, the
 * environments it is scoped to, its tags, and the ids of its process and published snapshot. Id,
 * space, project and tags have private setters and change through their Change methods. The
 * process and published snapshot ids can be reassigned, and each also has a method that clears it.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.RunbookTags;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>A runbook of a project, and the snapshot of it that is published (run by default).</summary>
public class Runbook(string id, SpaceId spaceId, ProjectId projectId, string name) : IDocument<RunbookIdentifier>, IRunbook
{
    /// <summary>
    /// The raw id string is wrapped as a RunbookDatabaseId, so a constructed runbook's Id is the
    /// database kind.
    /// </summary>
    public RunbookIdentifier Id { get; private set; } = new RunbookDatabaseId(id);
    public SpaceId SpaceId { get; private set; } = spaceId;
    public ProjectId ProjectId { get; private set; } = projectId;
    public string Name { get; } = name;
    public string Slug { get; init; } = string.Empty;
    public string? PublishedRunbookSnapshotId { get; set; }
    public string RunbookProcessId { get; set; } = string.Empty;
    public List<RunbookTag> RunbookTags { get; private set; } = [];
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public void NullifyRunbookProcessId() => RunbookProcessId = null;
    /// <summary>Snapshots are not imported yet, so an imported runbook has none published.</summary>
    public void NullifyPublishedRunbookSnapshotIdNotYetSupported() => PublishedRunbookSnapshotId = null;
    public IEnumerable<string> GetTagIds() => RunbookTags.Select(t => t.TagId);
    /// <summary>
    /// ToList copies the tags into a new list owned by the runbook, separate from the caller's
    /// sequence.
    /// </summary>
    public void ChangeTags(IEnumerable<RunbookTag> tags) => RunbookTags = tags.ToList();
    public ReferenceCollection<DeploymentEnvironmentId> Environments { get; init; } = new();

    public void ChangeProjectId(ProjectId projectId) => ProjectId = projectId;
    public void ChangeRunbookProcessId(string runbookProcessId) => RunbookProcessId = runbookProcessId;
    public void ChangePublishedRunbookSnapshotId(string? snapshotId) => PublishedRunbookSnapshotId = snapshotId;
}
