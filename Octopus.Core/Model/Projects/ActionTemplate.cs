/*
 * A space's step template: its action type, properties, parameters, packages, git dependencies,
 * logo and version number. Most state has private or init setters and changes only through the
 * Change, Override and logo methods. TakeSnapshot builds an ActionTemplateVersion from the current
 * state, with a latest-template id pointing back to this template. The snapshot gets the same
 * Packages, GitDependencies, Properties and Parameters instances, not copies, so in-place edits
 * made to them afterwards also show in the version; ChangeParameters is safe here because it swaps
 * in a new list.
 */
using Octopus.Core.Model.Packages;
using Octopus.Server.Extensibility.HostServices.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template of a space: an action's type and properties that steps can use.</summary>
public class ActionTemplate(string id, SpaceId spaceId, string name) : IActionTemplate, INamed, IMayHaveSpace, IHaveLogo
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    /// <summary>
    /// Non-null marks the template as based on a community template, which is all
    /// IsBasedOnCommunityTemplate checks.
    /// </summary>
    public string? CommunityActionTemplateId { get; private set; }
    public PropertiesDictionary Properties { get; private set; } = new();
    /// <summary>
    /// Empty string unless given at creation, since it is init-only.
    /// </summary>
    public string ActionType { get; init; } = string.Empty;
    /// <summary>
    /// Zero until OverrideVersion sets it; nothing here increments it.
    /// </summary>
    public int Version { get; private set; }
    public string? ImmutableId { get; init; }
    public string? Description { get; init; }
    public string? StepPackageVersion { get; init; }
    public List<GitDependency> GitDependencies { get; init; } = [];
    public JObject? Inputs { get; init; }

    public bool IsBasedOnCommunityTemplate() => CommunityActionTemplateId != null;
    public void ChangeName(string name) => Name = name;
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    /// <summary>
    /// Replaces the id after construction; snapshots taken before keep the old id as their
    /// latest-template id.
    /// </summary>
    public void WithId(string id) => Id = id;
    public void OverrideVersion(int version) => Version = version;

    /// <summary>The template as it is now, kept as a version of itself under the id given.</summary>
    public ActionTemplateVersion TakeSnapshot(ActionTemplateId versionId)
        => new(SpaceId, versionId, Name, ActionType, ImmutableId, Description, CommunityActionTemplateId, StepPackageVersion, Version, Id.ToActionTemplateId(),
            LogoAttachmentKey, LogoAttachmentMimeType, Packages, GitDependencies, Properties, Parameters, Inputs);

    /// <summary>
    /// Exposes the non-null SpaceId as nullable for IMayHaveSpace.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    /// <summary>
    /// Sets key and mime type together, and RemoveLogo clears both, so one is never set without the
    /// other.
    /// </summary>
    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
    public PackageReferenceCollection Packages { get; private set; } = new();
    public List<ActionTemplateParameter> Parameters { get; private set; } = [];

    public void ChangeCommunityActionTemplateId(string? communityActionTemplateId) => CommunityActionTemplateId = communityActionTemplateId;
    /// <summary>
    /// The collection expression builds a new list from the sequence, so the stored list is not the
    /// caller's.
    /// </summary>
    public void ChangeParameters(IEnumerable<ActionTemplateParameter> parameters) => Parameters = [.. parameters];
}
