/*
 * Applies a monitor's report to an event session. It records the monitor's error and loads the
 * deployment's sensitive values. It then either stores masked events and marks the session
 * completed, or, when no sensitive values are found, completes the session with a replacement
 * error and no events. Each manager call re-checks that the monitor installation owns the session.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Serilog;

namespace Octopus.Observability.Features.Events;

public class ModifyEventSessionCommandHandler : IHandleCommand<ModifyEventSessionCommand, ModifyEventSessionResponse>
{
    private readonly EventSessionManager eventSessionManager;
    private readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    private readonly ILogger logger;

    public ModifyEventSessionCommandHandler(EventSessionManager eventSessionManager, IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore, ILogger logger)
    {
        this.eventSessionManager = eventSessionManager;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.logger = logger;
    }
    public async Task<ModifyEventSessionResponse> Handle(ModifyEventSessionCommand command, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;

        // The monitor's error is written before the completion check below, so it is set even when
        // the command is then rejected because the session is already completed.
        eventSessionManager.SetError(command.SessionId, command.MonitorInstallationId, command.MonitorError);
        // This validates the session with the monitor as well
        var session = eventSessionManager.GetSessionForMonitor(command.SessionId, command.MonitorInstallationId);
        
        // Looks for the deployment-specific sensitive values that match the session's deployment;
        // no match gives null, which leads to the branch below.
        var sensitiveValues = await sensitiveValuesDocumentStore.Query()
            .OfType<KubernetesDeploymentSensitiveValues>()
            .SingleOrDefaultAsync(sv => sv.DeploymentId == session.ResourceDeploymentId, cancellationToken);

        // A session completed by an earlier report accepts no more events, so a repeated report
        // fails here.
        if (session.IsCompleted)
        {
            throw new InvalidOperationException($"Unable to add events to a completed session {command.SessionId}");
        }

        // Prevent a customer from seeing event manifests that could contain sensitive data.
        if (sensitiveValues is null)
        {
            // Completion is set before the error, so the replacement message overwrites the
            // monitor's error set above. The next user fetch then sees completion, this error and
            // no events, and removes the session.
            eventSessionManager.SetCompleted(command.SessionId, command.MonitorInstallationId);
            eventSessionManager.SetError(command.SessionId, command.MonitorInstallationId, new MonitorErrorResource("We couldn't determine if your resource's events include sensitive values. To keep your data secure, we won’t display events for this resource", MonitorErrorCode.EventsSensitiveValuesNotFound.ToString()));
            logger.Warning("Failed to load the sensitive values for deployment {DeploymentId}. To keep data secure, the events will not be displayed", session.ResourceDeploymentId);
            return new ModifyEventSessionResponse();
        }

        // Events are masked and added before completion is set, so by the time the session is
        // marked completed it already holds its events.
        eventSessionManager.AddEventsToSession(command.SessionId, command.MonitorInstallationId, command.Events.ToList(), sensitiveValues.SensitiveValues);
        eventSessionManager.SetCompleted(command.SessionId, command.MonitorInstallationId);
        
        return new ModifyEventSessionResponse();
    }
}
