using System.Collections.Generic;

namespace Octopus.Core.Model.Projects;

/// <summary>The build information of a package version a release uses: its work items.</summary>
public class ReleasePackageVersionBuildInformation
{
    public string? PackageId { get; init; }
    public string? Version { get; init; }
    public List<ReleaseWorkItem> WorkItems { get; init; } = [];
}
