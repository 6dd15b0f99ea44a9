using Octopus.Core.Persistence;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a deployment process (a project's, or a release's frozen snapshot).</summary>
public class DeploymentProcessIdentifier(string value) : CaseInsensitiveStringTinyType(value), IPersistenceTypedId
{
    public string ToLegacyStringId() => Value;
}
