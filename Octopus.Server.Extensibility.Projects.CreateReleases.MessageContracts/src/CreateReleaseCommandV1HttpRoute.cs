/*
 * Binds CreateReleaseCommandV1 and its response to an HTTP POST route scoped by a space id in the
 * path.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;

namespace Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts
{
    public class CreateReleaseCommandV1HttpRoute : IHttpCommandRouteFor<CreateReleaseCommandV1, CreateReleaseResponseV1>
    {
        public const string RoutePath = "releases/create/v1";

        /// <summary>
        /// Built from RoutePath, so a space id "Spaces-1" yields
        /// "/api/Spaces-1/releases/create/v1".
        /// </summary>
        [HttpRouteTemplate]
        public const string RouteTemplate = "/api/{spaceId}/" + RoutePath;

        public HttpMethod HttpMethod => HttpMethod.Post;
    }
}
