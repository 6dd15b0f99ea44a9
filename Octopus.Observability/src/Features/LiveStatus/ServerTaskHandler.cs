/*
 * Keeps each application instance's stored deployment status in step with the server task that
 * deploys it. A task that starts or resumes sets the status to Waiting. A task that succeeds sets
 * it to Live. A task that is cancelling, is cancelled, times out or fails sets it to Unavailable.
 * Each handler looks up the instance from the task's space, project, environment and tenant, and
 * writes only when the status actually changes. After each write it evicts that instance from the
 * status cache so the next read sees the new value.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;

namespace Octopus.Observability.Features.LiveStatus;

public class ServerTaskHandler :
    IHandleDomainEvent<ServerTaskStartedDomainEvent>,
    IHandleDomainEvent<ServerTaskResumedDomainEvent>,
    IHandleDomainEvent<ServerTaskCancelledDomainEvent>,
    IHandleDomainEvent<ServerTaskCancellingDomainEvent>,
    IHandleDomainEvent<ServerTaskTimedOutDomainEvent>,
    IHandleDomainEvent<ServerTaskFailedDomainEvent>,
    IHandleDomainEvent<ServerTaskSucceededDomainEvent>
{
    private readonly ApplicationInstanceRepository applicationInstanceRepository;
    private readonly ApplicationInstanceStatusCache applicationInstanceStatusCache;

    public ServerTaskHandler(ApplicationInstanceRepository applicationInstanceRepository,
        ApplicationInstanceStatusCache applicationInstanceStatusCache)
    {
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.applicationInstanceStatusCache = applicationInstanceStatusCache;
    }

    /// <summary>
    /// Cancelling is handled the same as cancelled, so the instance shows Unavailable as soon as
    /// cancellation begins rather than once it completes.
    /// </summary>
    public async Task Handle(ServerTaskCancelledDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToUnavailable(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskCancellingDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToUnavailable(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskTimedOutDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToUnavailable(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskFailedDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToUnavailable(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskSucceededDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToLive(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskStartedDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToWaiting(domainEvent.ServerTask, cancellationToken);

    public async Task Handle(ServerTaskResumedDomainEvent domainEvent, CancellationToken cancellationToken) =>
        await SetStatusToWaiting(domainEvent.ServerTask, cancellationToken);

    /// <summary>
    /// Skipping an instance already in Waiting avoids a repeated write and cache eviction, for
    /// example when a resume follows a start with no other transition in between.
    /// </summary>
    public async Task SetStatusToWaiting(ServerTask serverTask, CancellationToken cancellationToken)
    {
        var applicationInstance = await GetApplicationInstance(serverTask, cancellationToken);
        if (applicationInstance != null
            && applicationInstance.DeploymentStatus != ApplicationInstanceDeploymentStatus.Waiting)
        {
            await applicationInstanceRepository.UpdateDeploymentStatus(applicationInstance.Id,
                ApplicationInstanceDeploymentStatus.Waiting,
                cancellationToken);
            // The entry is evicted only after the write completes, so a later cache miss reloads
            // the new status from the repository.
            applicationInstanceStatusCache.Remove(applicationInstance.Id);
        }
    }

    /// <summary>
    /// Nothing happens when the task has no matching instance or the instance is already
    /// Unavailable.
    /// </summary>
    public async Task SetStatusToUnavailable(ServerTask serverTask, CancellationToken cancellationToken)
    {
        var applicationInstance = await GetApplicationInstance(serverTask, cancellationToken);
        if (applicationInstance != null
            && applicationInstance.DeploymentStatus != ApplicationInstanceDeploymentStatus.Unavailable)
        {
            await applicationInstanceRepository.UpdateDeploymentStatus(applicationInstance.Id,
                ApplicationInstanceDeploymentStatus.Unavailable,
                cancellationToken);
            applicationInstanceStatusCache.Remove(applicationInstance.Id);
        }
    }

    /// <summary>
    /// A success event moves the instance to Live from any other status, including Unavailable from
    /// an earlier failed attempt.
    /// </summary>
    public async Task SetStatusToLive(ServerTask serverTask, CancellationToken cancellationToken)
    {
        var applicationInstance = await GetApplicationInstance(serverTask, cancellationToken);
        if (applicationInstance != null
            && applicationInstance.DeploymentStatus != ApplicationInstanceDeploymentStatus.Live)
        {
            await applicationInstanceRepository.UpdateDeploymentStatus(applicationInstance.Id,
                ApplicationInstanceDeploymentStatus.Live,
                cancellationToken);
            applicationInstanceStatusCache.Remove(applicationInstance.Id);
        }
    }

    private async Task<ApplicationInstance?> GetApplicationInstance(ServerTask serverTask,
        CancellationToken cancellationToken)
    {
        // Tasks missing any of project, space or environment cannot identify an application
        // instance, so every status setter treats them as a no-op.
        if (serverTask.ProjectId is null || serverTask.SpaceId is null || serverTask.EnvironmentId is null)
            return null;

        // TenantId may be null and is passed through as is, so untenanted tasks look up the
        // untenanted instance; a null result also makes the callers do nothing.
        var applicationInstance = await applicationInstanceRepository.TryGet(
            serverTask.SpaceId,
            serverTask.ProjectId,
            serverTask.EnvironmentId,
            serverTask.TenantId,
            cancellationToken);
        return applicationInstance;
    }
}
