/*
 * Binds the tenanted deployment command and its response to an HTTP POST route. RoutePath equals
 * RouteTemplate without its "/api/{spaceId}/" prefix, so a change to one needs the same change in
 * the other.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateDeploymentTenantedCommandV1HttpRoute : IHttpCommandRouteFor<CreateDeploymentTenantedCommandV1, CreateDeploymentTenantedResponseV1>
    {
        public const string RoutePath = "deployments/create/tenanted/v1";

        [HttpRouteTemplate]
        public const string RouteTemplate = "/api/{spaceId}/deployments/create/tenanted/v1";

        public HttpMethod HttpMethod => HttpMethod.POST;
    }
}
