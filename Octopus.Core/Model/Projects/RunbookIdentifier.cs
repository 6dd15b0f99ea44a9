/*
 * Abstract, case-insensitive runbook id; ToLegacyStringId returns the wrapped string unchanged.
 */
using Octopus.Core.Persistence;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a runbook.</summary>
public abstract class RunbookIdentifier(string value) : CaseInsensitiveStringTinyType(value), IPersistenceTypedId
{
    public string ToLegacyStringId() => Value;
}
