/*
 * Wraps the project found for a GetProjectByNameRequest.
 */
namespace Octopus.Server.MessageContracts.Features.Projects;

public record GetProjectByNameResponse(ProjectResource Resource);
