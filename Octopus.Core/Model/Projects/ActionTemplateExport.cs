/*
 * An init-only export shape of a step template with the IActionTemplate members; strings default
 * to empty and collections to new empty instances, so unset members are empty rather than null,
 * except ImmutableId.
 */
using Octopus.Variables;
using Octopus.Server.Extensibility.HostServices.Model;
using System.Collections.Generic;
using Octopus.Core.Model.Packages;

namespace Octopus.Core.Model.Projects;

/// <summary>The export model of a step template.</summary>
public class ActionTemplateExport : IActionTemplate
{
    public string Id { get; init; } = "";
    public string ActionType { get; init; } = "";
    public PackageReferenceCollection Packages { get; init; } = new();
    public string Name { get; init; } = "";
    /// <summary>
    /// Zero when the exporter does not set it.
    /// </summary>
    public int Version { get; init; }
    public string? ImmutableId { get; init; }
    public List<GitDependency> GitDependencies { get; init; } = [];
    public PropertiesDictionary Properties { get; init; } = new();
    public List<ActionTemplateParameter> Parameters { get; init; } = [];
}
