namespace Octopus.Core.Model.Projects;

/// <summary>The version of a package that a snapshot selected for a step's action.</summary>
public class PackageStepVersion(string actionName, string? packageReferenceName, string? version)
{
    public string ActionName { get; private set; } = actionName;
    public string? PackageReferenceName { get; private set; } = packageReferenceName;
    public string? Version { get; private set; } = version;
}
