using System.Collections.Generic;

namespace Octopus.Core.Model.Attachments;

/// <summary>A document whose attachments are kept encrypted with the master key.</summary>
public interface IHaveEncryptedAttachments
{
    IEnumerable<AttachmentReference> AttachmentReferences { get; }
}
