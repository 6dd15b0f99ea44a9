/*
 * Asks for the deployment freezes that have the given names.
 */
namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

public record GetDeploymentFreezesByNamesRequest(string[] Names) : IRequest<GetDeploymentFreezesByNamesRequest, GetDeploymentFreezesByNamesResponse>;
