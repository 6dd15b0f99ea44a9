/*
 * Asks for one project by its name, paired with GetProjectByNameResponse.
 */
namespace Octopus.Server.MessageContracts.Features.Projects;

public record GetProjectByNameRequest(ProjectName ProjectName) : IRequest<GetProjectByNameRequest, GetProjectByNameResponse>;
