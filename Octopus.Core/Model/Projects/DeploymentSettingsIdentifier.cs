using Octopus.TinyTypes;

namespace Octopus.Core.Model.Projects;

/// <summary>The id of a project's deployment settings.</summary>
public class DeploymentSettingsIdentifier(string value) : CaseInsensitiveStringTinyType(value);
