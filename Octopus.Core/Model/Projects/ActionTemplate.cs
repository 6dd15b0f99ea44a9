using System.Collections.Generic;
using Octopus.Core.Model.Packages;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template of a space: an action's type and properties that steps can use.</summary>
public class ActionTemplate(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace, IHaveLogo
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string? CommunityActionTemplateId { get; private set; }
    public PropertiesDictionary Properties { get; private set; } = new();

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
    public PackageReferenceCollection Packages { get; private set; } = new();
    public List<ActionTemplateParameter> Parameters { get; private set; } = [];

    public void ChangeCommunityActionTemplateId(string? communityActionTemplateId) => CommunityActionTemplateId = communityActionTemplateId;
    public void ChangeParameters(IEnumerable<ActionTemplateParameter> parameters) => Parameters = [.. parameters];
}
