namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

/// <summary>A tool that is put on the PATH from the given folder of its package.</summary>
public abstract class InPathDeploymentTool : IDeploymentTool
{
    protected InPathDeploymentTool(DeploymentToolId id, string packageId, string? subFolder = null)
    {
        Id = id;
        PackageId = packageId;
        SubFolder = subFolder;
    }

    public DeploymentToolId Id { get; }
    public string PackageId { get; }
    public string? SubFolder { get; }
}
