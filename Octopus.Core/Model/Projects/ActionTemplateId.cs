using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a step template or of one of its versions.</summary>
public class ActionTemplateId(string value) : CaseInsensitiveStringTinyType(value);
