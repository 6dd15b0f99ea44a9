/*
 * Binds the runbook-run command and its response to an HTTP POST route. RoutePath is RouteTemplate
 * minus the "/api/{spaceId}/" prefix, so the two must change together.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateRunRunbookCommandV1HttpRoute : IHttpCommandRouteFor<CreateRunbookRunCommandV1, CreateRunbookRunResponseV1>
    {
        public const string RoutePath = "runbook-runs/create/v1";

        [HttpRouteTemplate]
        public const string RouteTemplate = "/api/{spaceId}/runbook-runs/create/v1";
        
        public HttpMethod HttpMethod => HttpMethod.POST;
    }
}
