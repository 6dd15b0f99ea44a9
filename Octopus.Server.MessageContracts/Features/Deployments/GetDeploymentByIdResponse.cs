/*
 * Wraps the single deployment found for a GetDeploymentByIdRequest.
 */
namespace Octopus.Server.MessageContracts.Features.Deployments;

public record GetDeploymentByIdResponse(DeploymentResource Deployment);
