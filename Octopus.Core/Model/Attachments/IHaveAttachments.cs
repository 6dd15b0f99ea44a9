/*
 * Implemented by documents that list the keys of the attachment-store entries they refer to.
 */
using System.Collections.Generic;

namespace Octopus.Core.Model.Attachments;

public interface IHaveAttachments
{
    IEnumerable<AttachmentReference> AttachmentReferences { get; }
}
