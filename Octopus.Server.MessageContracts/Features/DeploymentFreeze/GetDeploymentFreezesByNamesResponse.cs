/*
 * Holds the deployment freezes returned for a request by names.
 */
namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

public record GetDeploymentFreezesByNamesResponse(DeploymentFreezeResource[] DeploymentFreezes);
