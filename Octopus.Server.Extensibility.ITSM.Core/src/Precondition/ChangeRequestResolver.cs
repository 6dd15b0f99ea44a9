/*
 * Picks the change request that a deployment or runbook run is linked to by trying a fixed order
 * of strategies and stopping at the first one that returns a change. FindBestChange first builds a
 * change service for the context and stores it in a field, and every strategy then uses that
 * field. When a strategy finds or creates a change, it stores a server task approval that ties the
 * task to the change and reports analytics with how the link was made. Prior approvals are found
 * through stored deployments or runbook runs in the same environment. Those changes are then
 * fetched again from the change service and narrowed by the change selector.
 */
using System.Runtime.CompilerServices;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Model;
using Octopus.Server.Extensibility.ITSM.Core.Telemetry;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public class ChangeRequestResolver<TChangeRequest, TExecutionContext> : IChangeRequestResolver<TChangeRequest, TExecutionContext>
    where TChangeRequest : CreateChangeRequest
    where TExecutionContext : ItsmExecutionContext
{
    readonly IChangeDescriptionGenerator descriptionGenerator;
    readonly IItsmAnalytics analytics;
    readonly IChangeRequestFactory<TChangeRequest, TExecutionContext> changeRequestFactory;
    readonly IChangeServiceFactory<TChangeRequest, TExecutionContext> changeServiceFactory;
    readonly IDocumentStore<Deployment, MessageContracts.Features.Projects.Releases.Deployments.DeploymentId> deploymentDocumentStore;
    readonly IDocumentStore<RunbookRun, string> runbookRunDocumentStore;
    readonly IChangeSelector changeSelector;
    readonly IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore;
    readonly ISystemLog systemLog;
    /// <summary>
    /// Holds null until FindBestChange assigns it; the private strategies dereference it with the
    /// null-forgiving operator, so they only work when reached through FindBestChange.
    /// </summary>
    IItsmChangeService<TChangeRequest>? changeService;

    public ChangeRequestResolver(IChangeDescriptionGenerator descriptionGenerator,
        IItsmAnalytics analytics,
        IChangeRequestFactory<TChangeRequest, TExecutionContext> changeRequestFactory,
        IChangeServiceFactory<TChangeRequest, TExecutionContext> changeServiceFactory,
        IDocumentStore<Deployment, MessageContracts.Features.Projects.Releases.Deployments.DeploymentId> deploymentDocumentStore,
        IDocumentStore<RunbookRun, string> runbookRunDocumentStore,
        IChangeSelector changeSelector,
        IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
        ISystemLog systemLog)
    {
        this.descriptionGenerator = descriptionGenerator;
        this.analytics = analytics;
        this.changeRequestFactory = changeRequestFactory;
        this.changeServiceFactory = changeServiceFactory;
        this.deploymentDocumentStore = deploymentDocumentStore;
        this.runbookRunDocumentStore = runbookRunDocumentStore;
        this.changeSelector = changeSelector;
        this.serverTaskApprovalDocumentStore = serverTaskApprovalDocumentStore;
        this.systemLog = systemLog;
    }


    /// <summary>
    /// Because of the ?? chain, a strategy runs only when every earlier one returned null.
    /// CreateNewChange either returns a change or throws, so this method yields a change or throws,
    /// never null in practice.
    /// </summary>
    public async Task<Change?> FindBestChange(TExecutionContext context, CancellationToken ctx)
    {
        // Must come before the strategy chain, since every strategy calls the service stored here.
        changeService = await changeServiceFactory.Create(context, ctx);

        return await UserSpecifiedChange(context, ctx)
               ?? await CreateEmergencyChange(context, ctx)
               ?? await CreateContinuousDeploymentChangeRecord(context, ctx)
               ?? await PreviousApprovalForRelease(context, ctx)
               ?? await PreviousApprovalForRunbookSnapshot(context, ctx)
               ?? await FindExistingChange(context, ctx)
               ?? await CreateNewChange(context, ctx);
    }

    /// <summary>
    /// Serves both as the last fallback and as the emergency path; a null from the service becomes
    /// an exception, not a null result.
    /// </summary>
    async Task<Change> CreateNewChange(TExecutionContext context, CancellationToken ctx)
    {
        var title = descriptionGenerator.GenerateShortDescription(context);
        var change = await changeService!.Create(await changeRequestFactory.Create(title, context, ctx), ctx)
                     ?? throw new Exception("unable to find or create a change");
        await RecordApprovalAndAnalytics(context, change, LinkageMechanism.AutomaticallyCreated, ctx);
        return change;
    }

    /// <summary>
    /// Emergency requests skip the prior-approval and title-match lookups below, so they always get
    /// a freshly created change.
    /// </summary>
    async Task<Change?> CreateEmergencyChange(TExecutionContext context, CancellationToken ctx)
    {
        return context.IsEmergencyChangeRequest
            ? await CreateNewChange(context, ctx)
            : null;
    }
    /// <summary>
    /// Creates a change that is already approved as a standard change, for executions flagged as
    /// continuous deployment records; the link is still recorded as automatically created.
    /// </summary>
    async Task<Change?> CreateContinuousDeploymentChangeRecord(TExecutionContext context, CancellationToken ctx)
    {
        if (!context.IsContinuousDeploymentRecord)
        {
            return null;
        }

        var title = descriptionGenerator.GenerateShortDescription(context);
        var approvedChange = await changeService!.CreateApprovedStandardChange(await changeRequestFactory.Create(title, context, ctx), ctx);
        await RecordApprovalAndAnalytics(context, approvedChange, LinkageMechanism.AutomaticallyCreated, ctx);
        return approvedChange;
    }

    async Task<Change?> FindExistingChange(TExecutionContext context, CancellationToken ctx)
    {
        var title = descriptionGenerator.GenerateShortDescription(context);
        // Materialised once so the emptiness check and the selector do not enumerate the service
        // result twice.
        var candidateChanges = (await changeService!.FindByTitle(title, ctx)).ToList();
        if (!candidateChanges.Any())
        {
            return null;
        }

        // The selector can still return null for a non-empty list, in which case the chain falls
        // through to creating a new change.
        var changeToUse = changeSelector.SelectBestChange(candidateChanges);
        if (changeToUse == null)
        {
            return null;
        }

        LogVerboseMessage($"found matching Change Request via title match '{changeToUse.Number}'");

        await RecordApprovalAndAnalytics(context, changeToUse, LinkageMechanism.TitleTextMatched, ctx);
        return changeToUse;
    }

    /// <summary>
    /// Only deployments carry a release; this reuses a change already approved for an earlier
    /// deployment of the same release to the same environment.
    /// </summary>
    async Task<Change?> PreviousApprovalForRelease(TExecutionContext context, CancellationToken ctx)
    {
        if (context.Release == null)
        {
            return null;
        }

        var changeToUse = await GetPreviousApprovalsForRelease(context.Release, context.Environment, context.ApprovalProviderId, ctx);
        if (changeToUse == null)
        {
            return null;
        }

        LogVerboseMessage($"found matching Change Request from prior deployment '{changeToUse.Number}'");

        await RecordApprovalAndAnalytics(context, changeToUse, LinkageMechanism.RedeployAgainstPriorChange, ctx);
        return changeToUse;
    }

    async Task<Change?> PreviousApprovalForRunbookSnapshot(TExecutionContext context, CancellationToken ctx)
    {
        // The pattern match limits this path to runbook runs, matching earlier runs of the same
        // snapshot in the same environment.
        if (context.Execution is not RunbookRun runbookRun)
        {
            return null;
        }

        var changeToUse = await GetPreviousApprovalsForRunbookRun(runbookRun, context.Environment, context.ApprovalProviderId, ctx);
        if (changeToUse == null)
        {
            return null;
        }

        LogVerboseMessage($"Found matching Change Request from prior runbook run '{changeToUse.Number}'");

        await RecordApprovalAndAnalytics(context, changeToUse, LinkageMechanism.RedeployAgainstPriorChange, ctx);
        return changeToUse;
    }

    async Task<Change?> GetPreviousApprovalsForRelease(Release release, DeploymentEnvironmentBase environment, ApprovalProviderId providerId, CancellationToken ctx)
    {
        // The query is materialised before mapping, so the task id conversion runs in memory
        // rather than in the store query.
        var previousDeployments = (await deploymentDocumentStore.Query()
            .Where(d => d.EnvironmentId == environment.Id.ToDeploymentEnvironmentId()
                        && d.ReleaseId == release.Id)
            .ToListAsync(ctx))
            .Select(d => d.TaskId.ToServerTaskId());

        return await GetPreviousApprovalsForExecution(previousDeployments, providerId, ctx);
    }

    async Task<Change?> GetPreviousApprovalsForRunbookRun(RunbookRun runbookRun, DeploymentEnvironmentBase environment, ApprovalProviderId providerId, CancellationToken ctx)
    {
        var previousRunbookRuns = (await runbookRunDocumentStore.Query()
            .Where(r => r.EnvironmentId == environment.Id.ToDeploymentEnvironmentId()
                        && r.RunbookSnapshotId == runbookRun.RunbookSnapshotId)
            .ToListAsync(ctx)).Select(r => r.TaskId.ToServerTaskId());

        return await GetPreviousApprovalsForExecution(previousRunbookRuns, providerId, ctx);
    }

    /// <summary>
    /// Filters approvals to the given tasks and this approval provider, then DistinctBy on change
    /// id means a change linked to three earlier deployments is fetched only once. Changes the
    /// service no longer returns are logged and skipped, and if none remain the selector receives
    /// an empty list.
    /// </summary>
    async Task<Change?> GetPreviousApprovalsForExecution(IEnumerable<MessageContracts.Features.ServerTasks.ServerTaskId> taskIds, ApprovalProviderId providerId, CancellationToken ctx)
    {
        var approvalCrs = (await serverTaskApprovalDocumentStore.Query()
                .Where(a => taskIds.Contains(a.ServerTaskId) && a.ApprovalProviderId == providerId)
                .ToListAsync(ctx))
            .Select(a => a.Change)
            .DistinctBy(a => a.Id);
        var changes = new List<Change>();
        foreach (var cr in approvalCrs)
        {
            var change = await changeService!.Get(cr.Id, ctx);
            if (change != null)
            {
                changes.Add(change);
            }
            else
            {
                LogVerboseMessage($"unable to find previously used CR '{cr.Number}'.");
            }
        }

        var changeToUse = changeSelector.SelectBestChange(changes);
        return changeToUse;
    }

    /// <summary>
    /// Throws instead of returning null, so an unknown user-supplied number fails the execution
    /// rather than letting a later strategy link a different change.
    /// </summary>
    async Task<Change?> UserSpecifiedChange(TExecutionContext context, CancellationToken ctx)
    {
        if (!context.HasUserSpecifiedChangeRequestNumber)
        {
            return null;
        }

        var change = await changeService!.GetByChangeNumber(context.UserSpecifiedChangeRequestNumber, ctx)
                     ?? throw new Exception($"Manually specified Change Request '{context.UserSpecifiedChangeRequestNumber}' does not exist");

        LogVerboseMessage($"found manually linked change '{change.Number}'");

        await RecordApprovalAndAnalytics(context, change, LinkageMechanism.ManuallyLinked, ctx);
        return change;
    }

    /// <summary>
    /// The approval record is written before analytics, so if storing the approval throws, no
    /// analytics event is reported.
    /// </summary>
    async Task RecordApprovalAndAnalytics(ItsmExecutionContext context, Change change, LinkageMechanism linkageMechanism, CancellationToken ctx)
    {
        await RecordServerTaskApproval(change, context, ctx);
        await PublishAnalytics(context, linkageMechanism, ctx);
    }

    async Task PublishAnalytics(ItsmExecutionContext context, LinkageMechanism linkageMechanism, CancellationToken ctx)
    {
        await analytics.ReportExecutionMappingCreated(context, linkageMechanism, ctx);
    }

    async Task RecordServerTaskApproval(Change change, ItsmExecutionContext context, CancellationToken ctx)
    {
        // An id is allocated from the store first because the approval is constructed with it
        // before being added.
        var id = await serverTaskApprovalDocumentStore.AllocateId(ctx);
        await serverTaskApprovalDocumentStore.Add(new ServerTaskApproval(id, context.ServerTaskId,
            change.Id,
            context.Project.SpaceId,
            context.ApprovalProviderId,
            context.ConnectionId, change), ctx);
    }

    /// <summary>
    /// CallerMemberName fills in the calling method's name, so a call from FindExistingChange logs
    /// as "ChangeRequestResolver.FindExistingChange: …"; nameof on the open generic gives the name
    /// without type arguments.
    /// </summary>
    void LogVerboseMessage(string message, [CallerMemberName] string caller = "")
    {
        systemLog.Verbose($"{nameof(ChangeRequestResolver<,>)}.{caller}: {message}");
    }
}
