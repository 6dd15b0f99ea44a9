using Octopus.TinyTypes;

namespace Octopus.Core.Model;

/// <summary>The attachment key of a logo.</summary>
public class LogoAttachmentKey(string value) : CaseInsensitiveStringTinyType(value);
