/*
 * Carries a deployment freeze's typed id and its name, both required.
 */
namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

public class DeploymentFreezeResource
{
    public required DeploymentFreezeId Id { get; init; }
    public required string Name { get; init; }
}
