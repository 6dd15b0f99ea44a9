namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>The environments of the names given; a name that no environment has fails the lookup.</summary>
public record GetDeploymentEnvironmentsByNamesRequest(DeploymentEnvironmentName[] Names) : IRequest<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>;
