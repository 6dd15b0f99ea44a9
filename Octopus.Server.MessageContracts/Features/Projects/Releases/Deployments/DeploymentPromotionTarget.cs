using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>An environment that a release can be deployed to.</summary>
public class DeploymentPromotionTarget
{
    public required DeploymentEnvironmentId Id { get; init; }
    public required string Name { get; init; }
}
