/*
 * Returns the lines collected so far for a container-log session to the user who owns it. Once the
 * session has completed, it is removed from the repository. The caller's principal ID must match
 * the session's UserId, otherwise access is refused before anything is read or deleted.
 */
using Octopus.Core.Model.Users;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Observability.Features.ContainerLogs;

public class GetContainerLogsRequestHandler : IHandleRequest<GetContainerLogsRequest, GetContainerLogsResponse>
{
    private readonly IOctopusPrincipalInternal octopusPrincipal;
    private readonly IKubernetesSessionRepository<ContainerLogsSession, ContainerLogSessionId> sessionRepository;

    public GetContainerLogsRequestHandler(IOctopusPrincipalInternal octopusPrincipal,
        IKubernetesSessionRepository<ContainerLogsSession, ContainerLogSessionId> sessionRepository)
    {
        this.octopusPrincipal = octopusPrincipal;
        this.sessionRepository = sessionRepository;
    }

    public async Task<GetContainerLogsResponse> Handle(GetContainerLogsRequest request,
        CancellationToken cancellationToken)
    {
        var session = await sessionRepository.Get(request.SessionId, cancellationToken);
        var userId = ((IOctopusPrincipal)octopusPrincipal).Id.ToUserId();
        if (session.UserId != userId)
        {
            throw new UserDoesNotHaveAccessException($"User does not have access to this session {request.SessionId}",
                Array.Empty<string>());
        }

        if (session.IsCompleted)
        {
            // The response is built from the session object that was already loaded, so deleting
            // it first loses neither the lines nor the error.
            await sessionRepository.Delete(request.SessionId, cancellationToken);
        }

        return new GetContainerLogsResponse(session.LogLines.ToList(), session.IsCompleted) { Error = session.Error };
    }
}
