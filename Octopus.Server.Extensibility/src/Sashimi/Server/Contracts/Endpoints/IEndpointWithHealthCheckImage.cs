namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>An endpoint whose health check runs in a container image.</summary>
public interface IEndpointWithHealthCheckImage
{
    DeploymentActionContainer? Container { get; }
}
