namespace Octopus.Core.Model.Projects;

/// <summary>How release versions are made: from a template, or from the version of a package of the process (the donor).</summary>
public class VersioningStrategy
{
    public string? Template { get; set; }
    public DeploymentActionPackage? DonorPackage { get; set; }
}
