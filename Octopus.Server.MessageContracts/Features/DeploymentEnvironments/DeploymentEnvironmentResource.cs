/*
 * Carries an environment's id and name, both of which must be set on initialization.
 */
namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

public class DeploymentEnvironmentResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
