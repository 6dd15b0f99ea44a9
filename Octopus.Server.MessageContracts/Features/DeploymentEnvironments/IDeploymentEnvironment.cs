namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>The document of an environment; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IDeploymentEnvironment
{
}
