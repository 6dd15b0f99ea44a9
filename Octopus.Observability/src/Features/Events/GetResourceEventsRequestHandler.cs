/*
 * Returns the events gathered so far for a resource events session, but only to the user who owns
 * that session. It loads the session, compares its owner with the current principal's user id, and
 * throws on a mismatch. Once the session is marked completed, it is deleted before the response is
 * built. That makes the final, complete result readable once, and the response still carries the
 * events already loaded. The response holds a copy of the events, the completion flag and any
 * monitor error.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Users;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;
using UserId = Octopus.Server.MessageContracts.Features.Users.UserId;

namespace Octopus.Observability.Features.Events;

public class GetResourceEventsRequestHandler : IHandleRequest<GetResourceEventsRequest, GetResourceEventsResponse>
{
    readonly IOctopusPrincipalInternal octopusPrincipal;
    readonly IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository;

    public GetResourceEventsRequestHandler(
        IOctopusPrincipalInternal octopusPrincipal,
        IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository
    )
    {
        this.octopusPrincipal = octopusPrincipal;
        this.sessionRepository = sessionRepository;
    }

    public async Task<GetResourceEventsResponse> Handle(GetResourceEventsRequest request, CancellationToken cancellationToken)
    {
        var session = await sessionRepository.Get(request.SessionId, cancellationToken);
        var userId = octopusPrincipal.Id.ToUserId();
        // A session id alone is not enough, because another user's session is refused even when
        // its id is known.
        if (session.UserId != userId)
        {
            throw new UserDoesNotHaveAccessException($"User does not have access to this session {request.SessionId}");
        }

        // Deletion happens only after completion, so a caller polling an open session keeps seeing
        // partial results until the monitor finishes.
        if (session.IsCompleted)
        {
            await sessionRepository.Delete(request.SessionId, cancellationToken);
        }

        return new GetResourceEventsResponse(session.Events.ToList(), session.IsCompleted) { Error = session.Error };
    }
}
