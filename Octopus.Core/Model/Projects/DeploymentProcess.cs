using System.Linq;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>
/// A project's deployment process, or the snapshot of it that a release froze (their ids differ).
/// </summary>
[CompoundId("deploymentprocess")]
public class DeploymentProcess(string id, SpaceId spaceId, ProjectId projectId) : IDocument<DeploymentProcessIdentifier>, IProcess, Spaces.IMayHaveSpace
{
    public DeploymentProcessIdentifier Id { get; private set; } = new DeploymentProcessDatabaseId(id);
    public SpaceId SpaceId { get; private set; } = spaceId;
    public ProjectId ProjectId { get; set; } = projectId;
    /// <summary>The project (or, for a runbook's process, the runbook) the process belongs to.</summary>
    public string? OwnerId { get; set; }
    /// <summary>A snapshot's frozen copy, which no one edits.</summary>
    public bool IsFrozen { get; set; }
    public List<DeploymentStep> Steps { get; init; } = [];

    string INamed.Name => Id.Value;

    /// <summary>A project's own deployment process is named after the project.</summary>
    public static string GetIdStringForOwner(ProjectId projectId) => DeploymentProcessDatabaseId.DeriveFromProjectId(projectId).Value;
    public int Version { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<DeploymentAction> AllActions => Steps.SelectMany(s => s.Actions);
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<DeploymentAction> AllEnabledActions => AllActions.Where(a => !a.IsDisabled);
    /// <summary>The actions a deployment of the process runs: its enabled ones.</summary>
    public IEnumerable<DeploymentAction> GetAllResolvedEnabledActions() => AllEnabledActions;
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public List<DeploymentStep> GetOrderedProcessElements() => Steps;
    /// <summary>A snapshot is taken again only when the steps differ from the last one's.</summary>
    public bool HasChangedSinceLastSnapshot(IProcess lastSnapshot) => !ProcessComparison.SameSteps(this, lastSnapshot);
}
