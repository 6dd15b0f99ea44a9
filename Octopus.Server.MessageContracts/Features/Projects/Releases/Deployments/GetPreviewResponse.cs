/*
 * Reply to GetPreviewRequest, wrapping the DeploymentPreviewResource it produced.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public record GetPreviewResponse(DeploymentPreviewResource Resource);
