/*
 * Binds the Git runbook-run command and its response to an HTTP POST route. RoutePath is
 * RouteTemplate without its "/api/{spaceId}/" prefix, so the two must be kept in step.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateRunGitRunbookCommandV1HttpRoute : IHttpCommandRouteFor<CreateGitRunbookRunCommandV1, CreateGitRunbookRunResponseV1>
    {
        public const string RoutePath = "runbook-runs/git/create/v1";

        [HttpRouteTemplate]
        public const string RouteTemplate = "/api/{spaceId}/runbook-runs/git/create/v1";
        
        public HttpMethod HttpMethod => HttpMethod.POST;
    }
}
