/*
 * Answers a user's poll for a session's events. It resolves the calling principal to a user id,
 * fetches the session through the user-checked lookup, and returns a snapshot of its events,
 * completion flag and error.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Users;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Observability.Features.Events;

public class FetchEventsRequestHandler : IHandleRequest<FetchEventsRequest, FetchEventsResponse>
{
    private readonly IOctopusPrincipalInternal octopusPrincipal;
    private readonly EventSessionManager eventSessionManager;

    public FetchEventsRequestHandler(IOctopusPrincipalInternal octopusPrincipal, EventSessionManager eventSessionManager)
    {
        this.octopusPrincipal = octopusPrincipal;
        this.eventSessionManager = eventSessionManager;
    }

    public async Task<FetchEventsResponse> Handle(FetchEventsRequest request, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        // When IsCompleted is true, this call has already removed the session, so this response is
        // the last one and a later poll with the same id throws.
        var session = eventSessionManager.GetAndRemoveCompletedSessionForUser(request.SessionId, octopusPrincipal.Id.ToUserId());
        return new FetchEventsResponse(session.GetEvents().ToList(), session.IsCompleted)
        {
            Error = session.Error,
        };
    }
}
