using Octopus.Core.Model.Packages;

namespace Octopus.Core.Model.Projects;

/// <summary>The export model of a version of a step template.</summary>
public class ActionTemplateVersionExport : IActionTemplate
{
    public string Id { get; init; } = "";
    public string ActionType { get; init; } = "";
    public PackageReferenceCollection Packages { get; init; } = new();
}
