namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

/// <summary>A tool whose PowerShell modules are loaded from the given folders of its package before the script runs.</summary>
public abstract class BoostrapperModuleDeploymentTool : IDeploymentTool
{
    protected BoostrapperModuleDeploymentTool(DeploymentToolId id, string packageId, string[] modulePaths, string[] supportedPlatforms)
    {
        Id = id;
        PackageId = packageId;
        ModulePaths = modulePaths;
        SupportedPlatforms = supportedPlatforms;
    }

    public DeploymentToolId Id { get; }
    public string PackageId { get; }
    public string[] ModulePaths { get; }
    public string[] SupportedPlatforms { get; }
}
