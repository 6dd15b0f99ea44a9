using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects;

/// <summary>A saved version of a step template.</summary>
public class ActionTemplateVersion(string id, SpaceId spaceId, string name, int version, string latestActionTemplateId) : IId, INamed, IMayHaveSpace, IHaveLogo
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public int Version { get; private set; } = version;
    public string LatestActionTemplateId { get; private set; } = latestActionTemplateId;
    public string? CommunityActionTemplateId { get; private set; }

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
}
