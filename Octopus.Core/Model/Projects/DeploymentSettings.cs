/*
 * Holds one project's deployment defaults: templates for deployment changes and release notes, the
 * default guided failure mode, the skip-if-already-installed default, the versioning strategy and
 * the connectivity policy. Both constructors build the same object; the second only takes its
 * arguments in a different order. SpaceId can change only through ChangeSpaceId, and the explicit
 * IMayHaveSpace member exposes it as nullable.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>The deployment settings a project owns (one a project).</summary>
public class DeploymentSettings(DeploymentSettingsIdentifier id, SpaceId spaceId, ProjectId projectId) : IId<DeploymentSettingsIdentifier>, IMayHaveSpace
{
    public DeploymentSettingsIdentifier Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public ProjectId ProjectId { get; set; } = projectId;
    public string? DeploymentChangesTemplate { get; set; }
    public string? ReleaseNotesTemplate { get; set; }
    public GuidedFailureMode DefaultGuidedFailureMode { get; set; }
    public bool DefaultToSkipIfAlreadyInstalled { get; set; }
    public VersioningStrategy VersioningStrategy { get; set; } = new();
    public DeploymentConnectivityPolicy ConnectivityPolicy { get; set; } = new();

    public DeploymentSettings(SpaceId spaceId, ProjectId projectId, DeploymentSettingsIdentifier id) : this(id, spaceId, projectId)
    {
    }

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
}
