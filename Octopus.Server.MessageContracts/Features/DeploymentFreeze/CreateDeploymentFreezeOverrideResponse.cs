/*
 * Returns the deployment that a freeze override command created.
 */
using Octopus.Server.MessageContracts.Features.Deployments;

namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

public record CreateDeploymentFreezeOverrideResponse(DeploymentResource Deployment);
