using Octopus.TinyTypes;

namespace Octopus.Core.Model.Artifacts;

/// <summary>The key of an attachment's content in the attachment store.</summary>
public class AttachmentKey(string value) : CaseInsensitiveStringTinyType(value);
