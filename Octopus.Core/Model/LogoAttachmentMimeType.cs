using Octopus.TinyTypes;

namespace Octopus.Core.Model;

/// <summary>The mime type of a logo's content.</summary>
public class LogoAttachmentMimeType(string value) : CaseInsensitiveStringTinyType(value);
