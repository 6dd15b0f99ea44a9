using Octopus.Core.Persistence;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a runbook process (a runbook's, or a snapshot's frozen copy).</summary>
public class RunbookProcessIdentifier(string value) : CaseInsensitiveStringTinyType(value), IPersistenceTypedId
{
    public string ToLegacyStringId() => Value;
}
