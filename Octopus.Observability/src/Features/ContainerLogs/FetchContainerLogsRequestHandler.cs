/*
 * Returns the log lines held by a container log session, looked up by session id and the current
 * user, together with the session's completion flag and any error it recorded.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Users;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Observability.Features.ContainerLogs
{
    public class FetchContainerLogsRequestHandler(
        IOctopusPrincipalInternal octopusPrincipal,
        ContainerLogSessionManager containerLogSessionManager
    ) : IHandleRequest<FetchContainerLogsRequest, FetchContainerLogsResponse>
    {
        public async Task<FetchContainerLogsResponse> Handle(FetchContainerLogsRequest request, CancellationToken cancellationToken)
        {
            // Awaits an already finished task only so that the async method contains an await. The
            // work below runs synchronously.
            await Task.CompletedTask;

            var session = containerLogSessionManager.GetAndRemoveCompletedSessionForUser(request.SessionId, octopusPrincipal.Id.ToUserId());

            return new FetchContainerLogsResponse(session.GetLogLines().ToList(), session.IsCompleted)
            {
                Error = session.Error
            };
        }
    }
}
