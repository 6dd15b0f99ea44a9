/*
 * Holds a space's id, name, default and private flags, and an optional logo.
 */
using Octopus.Data.Model;

namespace Octopus.Core.Model.Spaces;

/// <summary>A space: the partition that projects, environments and the rest belong to.</summary>
public class Space : IId, INamed, IHaveLogo
{
    public Space(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; private set; }
    public string Name { get; }
    public bool IsDefault { get; set; }
    public bool IsPrivate { get; set; }
    public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
    public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }

    /// <summary>
    /// The key and its MIME type are assigned as a pair, so they change together; RemoveLogo clears
    /// both at once.
    /// </summary>
    public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
    public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
}
