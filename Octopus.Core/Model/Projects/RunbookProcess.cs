using System.Linq;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A runbook's process, or the frozen copy of it that a snapshot or run used.
/// </summary>
[CompoundId("RunbookProcess")]
public class RunbookProcess(string id, SpaceId spaceId, ProjectId projectId) : IDocument<RunbookProcessIdentifier>, IProcess, Spaces.IMayHaveSpace
{
    public RunbookProcessIdentifier Id { get; private set; } = new RunbookProcessDatabaseId(id);
    public SpaceId SpaceId { get; private set; } = spaceId;
    public ProjectId ProjectId { get; set; } = projectId;
    /// <summary>The project (or, for a runbook's process, the runbook) the process belongs to.</summary>
    public string? OwnerId { get; set; }
    /// <summary>A snapshot's frozen copy, which no one edits.</summary>
    public bool IsFrozen { get; set; }
    public string RunbookId { get; init; } = string.Empty;
    public List<DeploymentStep> Steps { get; init; } = [];

    string INamed.Name => Id.Value;
    /// <summary>A runbook's process is named after the runbook.</summary>
    public static string GetIdForOwner(RunbookId runbookId) => "RunbookProcess-" + runbookId.Value;
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<DeploymentAction> AllActions => Steps.SelectMany(s => s.Actions);
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<DeploymentAction> AllEnabledActions => AllActions.Where(a => !a.IsDisabled);
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public List<DeploymentStep> GetOrderedProcessElements() => Steps;
    /// <summary>A snapshot is taken again only when the steps differ from the last one's.</summary>
    public bool HasChangedSinceLastSnapshot(IProcess lastSnapshot) => !ProcessComparison.SameSteps(this, lastSnapshot);
}
