/*
 * Reply to GetTemplateRequest, carrying one DeploymentTemplateResource for the release.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public record GetTemplateResponse(DeploymentTemplateResource DeploymentTemplate);
