namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

public class DeploymentEnvironmentResource
{
    public required DeploymentEnvironmentId Id { get; init; }
    public required string Name { get; init; }
}
