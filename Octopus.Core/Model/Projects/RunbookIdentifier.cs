using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a runbook.</summary>
public class RunbookIdentifier(string value) : CaseInsensitiveStringTinyType(value)
{
    public string ToLegacyStringId() => Value;
}
