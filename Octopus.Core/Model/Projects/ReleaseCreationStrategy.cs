namespace Octopus.Core.Model.Projects;

/// <summary>How releases of a project are created automatically: the channel they go to.</summary>
public class ReleaseCreationStrategy
{
    public string? ChannelId { get; set; }
    /// <summary>The package of the process whose push creates a release.</summary>
    public DeploymentActionPackage? ReleaseCreationPackage { get; set; }
}
