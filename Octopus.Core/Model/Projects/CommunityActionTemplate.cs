using Octopus.Data.Model;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template from the community library, kept by the server for every space.</summary>
public class CommunityActionTemplate(string id, string name) : IId, INamed, IHaveLogo
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
}
