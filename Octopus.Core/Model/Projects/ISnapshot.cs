using System.Collections.Generic;

namespace Octopus.Core.Model.Projects;

/// <summary>A release or runbook snapshot: the package versions it selected for its steps.</summary>
public interface ISnapshot
{
    List<PackageStepVersion> SelectedPackages { get; }
}
