using Octopus.Core.Model.Packages;

namespace Octopus.Core.Model.Projects;

/// <summary>The export model of a step template.</summary>
public class ActionTemplateExport : IActionTemplate
{
    public string Id { get; init; } = "";
    public string ActionType { get; init; } = "";
    public PackageReferenceCollection Packages { get; init; } = new();
}
