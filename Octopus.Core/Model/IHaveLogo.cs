namespace Octopus.Core.Model;

/// <summary>A document with a logo, kept in the attachment store under its key.</summary>
public interface IHaveLogo
{
    LogoAttachmentKey? LogoAttachmentKey { get; }
    LogoAttachmentMimeType? LogoAttachmentMimeType { get; }
    void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType);
    void RemoveLogo();
}
