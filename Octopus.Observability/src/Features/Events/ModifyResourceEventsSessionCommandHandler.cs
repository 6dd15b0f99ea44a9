/*
 * Takes a Kubernetes monitor's reply for a resource events session and records it on the stored
 * session. The monitor installation must match the one the session was created for. A reported
 * monitor error completes the session with that error. Otherwise the handler looks up the
 * sensitive values of the session's deployment and hands them to the session along with the
 * events, and the session masks and stores them and marks itself completed. Each path that changes
 * the session stores it before returning an empty response.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Shared;
using Serilog;

namespace Octopus.Observability.Features.Events;

public class ModifyResourceEventsSessionCommandHandler : IHandleCommand<ModifyResourceEventsSessionCommand, ModifyResourceEventsSessionResponse>
{
    readonly IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository;
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    readonly ILogger logger;

    public ModifyResourceEventsSessionCommandHandler(
        IKubernetesSessionRepository<ResourceEventsSession, ResourceEventsSessionId> sessionRepository,
        IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore,
        ILogger logger
    )
    {
        this.sessionRepository = sessionRepository;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.logger = logger;
    }

    public async Task<ModifyResourceEventsSessionResponse> Handle(ModifyResourceEventsSessionCommand command, CancellationToken cancellationToken)
    {
        var session = await sessionRepository.Get(command.SessionId, cancellationToken);
        // Only the monitor installation the session was opened for may write to it.
        if (session.MonitorInstallationId != command.MonitorInstallationId)
        {
            throw new InvalidOperationException($"Kubernetes Monitor does not have access to this session {command.SessionId}");
        }

        // A monitor error takes precedence over any events in the same command, which are not
        // stored.
        if (command.MonitorError is not null)
        {
            session.SetError(command.MonitorError);
            await sessionRepository.Store(session, cancellationToken);
            return new ModifyResourceEventsSessionResponse();
        }

        // Of all stored sensitive value records, only deployment records are considered, matched
        // on the session's deployment id.
        var sensitiveValues = await sensitiveValuesDocumentStore.Query()
            .OfType<KubernetesDeploymentSensitiveValues>()
            .SingleOrDefaultAsync(sv => sv.DeploymentId == session.ResourceDeploymentId, cancellationToken);
        // When no record exists, the session is completed with a NotFound error instead of keeping
        // events whose sensitive values could not be masked.
        if (sensitiveValues is null)
        {
            var error = new MonitorErrorResource(
                "We couldn't determine if your resource's events include sensitive values. To keep your data secure, we won't display events for this resource",
                MonitorErrorCode.NotFound.ToString()
            );
            session.SetError(error);
            await sessionRepository.Store(session, cancellationToken);
            logger.Warning("Failed to load the sensitive values for deployment {DeploymentId}. To keep data secure, the events will not be displayed",
                session.ResourceDeploymentId);
            return new ModifyResourceEventsSessionResponse();
        }

        // AddEvents masks the events and completes the session, so this store is the last change
        // the session accepts.
        session.AddEvents(command.Events.ToList(), sensitiveValues.SensitiveValues);
        await sessionRepository.Store(session, cancellationToken);
        return new ModifyResourceEventsSessionResponse();
    }
}
