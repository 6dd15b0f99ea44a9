/*
 * Binds the create-channel command and its response type to an HTTP POST on the space-scoped
 * channels route.
 */
using Octopus.Server.MessageContracts.Base.HttpRoutes;
using Octopus.Server.MessageContracts.Features.Projects.Channels;

namespace Octopus.Server.MessageContracts.HttpRoutes;

public class CreateChannelCommandRoute : IHttpCommandRouteFor<CreateChannelCommand, CreateChannelResponse>
{
    [HttpRouteTemplate]
    public const string Route = "api/{spaceId}/channels";

    public HttpMethod HttpMethod { get; } = HttpMethod.Post;
}
