namespace Octopus.Core.Model.Projects;

/// <summary>A parameter (variable template) of a step template, project or library variable set.</summary>
public class ActionTemplateParameter
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
