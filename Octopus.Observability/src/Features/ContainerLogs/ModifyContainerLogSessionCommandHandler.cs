/*
 * Applies a monitor's reply to a container-log session: either an error, or the fetched log lines,
 * which are masked with the deployment's sensitive values before being stored. Only the monitor
 * installation the session was created for may modify it. When the deployment's sensitive values
 * cannot be found, the lines are discarded and the session is completed with an error instead, so
 * logs are not stored unmasked.
 */
using Octopus.Core.Extensions;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Serilog;

namespace Octopus.Observability.Features.ContainerLogs;

public class ModifyContainerLogSessionCommandHandler : IHandleCommand<ModifyContainerLogSessionCommand, ModifyContainerLogSessionResponse>
{
    private readonly IKubernetesSessionRepository<ContainerLogsSession, ContainerLogSessionId> sessionRepository;
    private readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    private readonly ILogger logger;

    public ModifyContainerLogSessionCommandHandler(IKubernetesSessionRepository<ContainerLogsSession, ContainerLogSessionId> sessionRepository, IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore, ILogger logger)
    {
        this.sessionRepository = sessionRepository;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.logger = logger;
    }

    public async Task<ModifyContainerLogSessionResponse> Handle(ModifyContainerLogSessionCommand command, CancellationToken cancellationToken)
    {
        var session = await sessionRepository.Get(command.SessionId, cancellationToken);
        if (session.MonitorInstallationId != command.MonitorInstallationId)
            throw new InvalidOperationException($"Kubernetes Monitor does not have access to this session {command.SessionId}");

        // A reported error completes the session without looking up sensitive values or touching
        // the lines.
        if (command.MonitorError != null)
        {
            session.SetError(command.MonitorError);
            await sessionRepository.Store(session, cancellationToken);
            return new ModifyContainerLogSessionResponse();
        }

        // Only deployment-level sensitive values are considered, matched on the session's
        // deployment; SingleOrDefaultAsync yields null when none match.
        var sensitiveValues = await sensitiveValuesDocumentStore.Query()
            .OfType<KubernetesDeploymentSensitiveValues>()
            .SingleOrDefaultAsync(sv => sv.DeploymentId == session.ResourceDeploymentId, cancellationToken);

        // Without the values the lines cannot be masked, so this path records an error on the
        // session for the user and logs a warning with the deployment ID.
        if (sensitiveValues is null)
        {
            var errorResource = new MonitorErrorResource(
                "We couldn't determine if your resource's logs include sensitive values. To keep your data secure, we won't display logs for this resource",
                MonitorErrorCode.Unexpected.ToString());
            session.SetError(errorResource);
            await sessionRepository.Store(session, cancellationToken);
            logger.Warning("Failed to load the sensitive values for deployment {DeploymentId}. To keep data secure, the logs will not be displayed", session.ResourceDeploymentId);
            return new ModifyContainerLogSessionResponse();
        }
            
            
        // AddLogLines throws if the session has already completed, so a second reply for the same
        // session fails here before anything is stored.
        session.AddLogLines(command.LogLines.ToList(), sensitiveValues.SensitiveValues);
        
        await sessionRepository.Store(session, cancellationToken);
        return new ModifyContainerLogSessionResponse();
    }
}
