using Octopus.Variables;
using System.Collections.Generic;
using Octopus.Core.Model.Packages;
using Octopus.Server.Extensibility.HostServices.Model;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template, or the export of one or of one of its versions.</summary>
public interface IActionTemplate : Octopus.Data.Model.IId
{
    string Name { get; }
    int Version { get; }
    string? ImmutableId { get; }
    string ActionType { get; }
    PackageReferenceCollection Packages { get; }
    List<GitDependency> GitDependencies { get; }
    PropertiesDictionary Properties { get; }
    List<ActionTemplateParameter> Parameters { get; }
}
