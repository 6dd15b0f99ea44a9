/*
 * A saved version of a step template, filled by the long constructor from a live template's state
 * and linked back to it through LatestActionTemplateId. Apart from setting or removing the logo,
 * it has no methods that change its content after construction. The long constructor first runs
 * the primary one for the identity fields, then assigns the rest, so every member other than the
 * logo comes from the template's state at snapshot time.
 */
using Octopus.Variables;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Core.Model.Packages;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>A saved version of a step template.</summary>
public class ActionTemplateVersion(string id, SpaceId spaceId, string name, int version, string latestActionTemplateId) : IActionTemplate, INamed, IMayHaveSpace, IHaveLogo
{
    /// <summary>
    /// Unwraps the typed ids into the strings the primary constructor takes, so Id and
    /// LatestActionTemplateId are stored as plain strings.
    /// </summary>
    public ActionTemplateVersion(SpaceId spaceId, ActionTemplateId id, string name, string actionType, string? immutableId, string? description, string? communityActionTemplateId,
        string? stepPackageVersion, int version, ActionTemplateId latestActionTemplateId, LogoAttachmentKey? logoAttachmentKey, LogoAttachmentMimeType? logoAttachmentMimeType, PackageReferenceCollection packages,
        List<GitDependency> gitDependencies, PropertiesDictionary properties, List<ActionTemplateParameter> parameters, JObject? inputs)
        : this(id.Value, spaceId, name, version, latestActionTemplateId.Value)
    {
        ActionType = actionType;
        ImmutableId = immutableId;
        Description = description;
        CommunityActionTemplateId = communityActionTemplateId;
        StepPackageVersion = stepPackageVersion;
        LogoAttachmentKey = logoAttachmentKey;
        LogoAttachmentMimeType = logoAttachmentMimeType;
        // The collections are stored as given, not copied, so in-place edits the source template
        // later makes to them also show in this version.
        Packages = packages;
        GitDependencies = gitDependencies;
        Properties = properties;
        Parameters = parameters;
        Inputs = inputs;
    }

    /// <summary>
    /// Empty string unless the long constructor sets it.
    /// </summary>
    public string ActionType { get; private set; } = string.Empty;
    public string? ImmutableId { get; private set; }
    public string? Description { get; private set; }
    public string? StepPackageVersion { get; private set; }
    public PackageReferenceCollection Packages { get; private set; } = new();
    public List<GitDependency> GitDependencies { get; private set; } = [];
    public PropertiesDictionary Properties { get; private set; } = new();
    public List<ActionTemplateParameter> Parameters { get; private set; } = [];
    public JObject? Inputs { get; private set; }

    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    /// <summary>
    /// The template's Version number when the snapshot was taken, not a count of snapshots.
    /// </summary>
    public int Version { get; private set; } = version;
    /// <summary>
    /// Id of the live template this version was taken from; several versions can carry the same
    /// one.
    /// </summary>
    public string LatestActionTemplateId { get; private set; } = latestActionTemplateId;
    /// <summary>
    /// Null unless the long constructor passes one.
    /// </summary>
    public string? CommunityActionTemplateId { get; private set; }

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    /// <summary>
    /// Sets key and mime type together, and RemoveLogo clears both.
    /// </summary>
    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
}
