/*
 * Asks for one deployment by its id within a space; the IRequest type arguments pair it with
 * GetDeploymentByIdResponse.
 */
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Deployments;

public record GetDeploymentByIdRequest(DeploymentId DeploymentId, SpaceId SpaceId) : IRequest<GetDeploymentByIdRequest, GetDeploymentByIdResponse>;
