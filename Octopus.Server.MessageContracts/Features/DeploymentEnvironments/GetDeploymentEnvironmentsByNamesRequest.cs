namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>The environments of the names given that exist; unknown names are left out.</summary>
public record GetDeploymentEnvironmentsByNamesRequest(DeploymentEnvironmentName[] Names) : IRequest<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>;
