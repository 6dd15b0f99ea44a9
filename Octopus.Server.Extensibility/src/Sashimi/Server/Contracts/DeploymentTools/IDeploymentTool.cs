namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

/// <summary>A tool package that the server ships with the runner for the steps that need it.</summary>
public interface IDeploymentTool
{
    DeploymentToolId Id { get; }
    string PackageId { get; }
}
