/*
 * Reply wrapping the DeploymentResource produced for a create-deployment request.
 */
using Octopus.Server.MessageContracts.Features.Deployments;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public record CreateDeploymentResponse(DeploymentResource Deployment);
