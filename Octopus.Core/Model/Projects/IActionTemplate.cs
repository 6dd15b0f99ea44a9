using Octopus.Core.Model.Packages;

namespace Octopus.Core.Model.Projects;

/// <summary>A step template, or the export of one or of one of its versions.</summary>
public interface IActionTemplate : Octopus.Data.Model.IId
{
    string ActionType { get; }
    PackageReferenceCollection Packages { get; }
}
