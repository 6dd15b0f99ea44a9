/*
 * Models a tenant as a map from each connected project to its environments, plus a list of tags
 * and an optional logo. Connecting, disconnecting and replacing the map all go through
 * ProjectEnvironments, so IsConnected and GetConnectedProjectIds reflect the latest call. Tags are
 * kept as id and name pairs, and tags added by id take that id as their name too.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;

namespace Octopus.Core.Model.Tenants;

/// <summary>
/// A tenant: the projects it is connected to, with the environments of each, and its tags.
/// </summary>
public class Tenant(string id, string name) : IId, INamed, IMayHaveSpace, ITenant, IHaveLogo
{
    public string Id { get; private set; } = id;
    public string Name { get; } = name;
    public SpaceId? SpaceId { get; set; }
    public Dictionary<ProjectId, List<DeploymentEnvironmentId>> ProjectEnvironments { get; private set; } = new();
    public List<TenantTag> TenantTags { get; private set; } = new();
    public string? ClonedFromTenantId { get; private set; }
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Copies the keys into a list, so callers can disconnect projects while iterating over the
    /// result.
    /// </summary>
    public IEnumerable<ProjectId> GetConnectedProjectIds() => ProjectEnvironments.Keys.ToList();

    public void DisconnectProject(ProjectId projectId) => ProjectEnvironments.Remove(projectId);
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    /// <summary>
    /// The key and its MIME type are assigned together; RemoveLogo clears both.
    /// </summary>
    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);

    public IReadOnlyDictionary<ProjectId, List<DeploymentEnvironmentId>> GetProjectEnvironments() => ProjectEnvironments;
    public bool IsConnected(ProjectId projectId) => ProjectEnvironments.ContainsKey(projectId);
    /// <summary>
    /// Replaces any earlier environments of the project rather than merging them; connecting P1
    /// with E1 and then with E2 leaves only E2.
    /// </summary>
    public void ConnectProject(ProjectId projectId, IEnumerable<DeploymentEnvironmentId> environmentIds) => ProjectEnvironments[projectId] = [.. environmentIds];
    /// <summary>
    /// Rebuilds the whole map from the given one, so any project absent from it is disconnected.
    /// </summary>
    public void ChangeProjectEnvironments(IDictionary<ProjectId, ReferenceCollection<DeploymentEnvironmentId>> projectEnvironments)
        => ProjectEnvironments = projectEnvironments.ToDictionary(p => p.Key, p => p.Value.ToList());
    public IEnumerable<string> GetTenantTags() => TenantTags.Select(t => t.Id);

    /// <summary>The tags by their (canonical) ids; a tag keeps its name when the list keeps its place.</summary>
    public void ChangeTenantTags(IList<string> tagIds)
        => TenantTags = tagIds.Select((id, i) => new TenantTag(new TagCanonicalId(id), tagIds.Count == TenantTags.Count ? TenantTags[i].CanonicalName : new TagCanonicalName(id))).ToList();
    public void DisconnectAllProjects() => ProjectEnvironments.Clear();
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public void ChangeClonedFromTenantId(string? tenantId) => ClonedFromTenantId = tenantId;
    /// <summary>
    /// Appends to the existing tags without removing duplicates, naming each new tag after its id.
    /// </summary>
    public void AddTenantTags(IEnumerable<string> tagIds) => TenantTags.AddRange(tagIds.Select(ToTenantTag));
    static TenantTag ToTenantTag(string tagId) => new(new TagCanonicalId(tagId), new TagCanonicalName(tagId));
}

/// <summary>
/// Lets callers read an entry of ProjectEnvironments as ProjectId and DeploymentEnvironmentIds
/// instead of Key and Value.
/// </summary>
public static class TenantProjectEnvironmentExtensions
{
    /// <summary>A connection of a tenant's ProjectEnvironments: the project, with its environments as the value.</summary>
    extension(KeyValuePair<ProjectId, List<DeploymentEnvironmentId>> projectEnvironment)
    {
        public ProjectId ProjectId => projectEnvironment.Key;
        // Copies the list into a fresh array, so edits to the array do not change the tenant.
        public DeploymentEnvironmentId[] DeploymentEnvironmentIds => projectEnvironment.Value.ToArray();
    }
}
