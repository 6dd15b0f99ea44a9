/*
 * Binds the untenanted deployment command and its response to an HTTP POST route. RoutePath equals
 * RouteTemplate with the "/api/{spaceId}/" prefix removed, so the two must change together.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateDeploymentUntenantedCommandV1HttpRoute : IHttpCommandRouteFor<CreateDeploymentUntenantedCommandV1, CreateDeploymentUntenantedResponseV1>
    {
        public const string RoutePath = "deployments/create/untenanted/v1";

        [HttpRouteTemplate]
        public const string RouteTemplate = "/api/{spaceId}/deployments/create/untenanted/v1";
        
        public HttpMethod HttpMethod => HttpMethod.POST;
    }
}
