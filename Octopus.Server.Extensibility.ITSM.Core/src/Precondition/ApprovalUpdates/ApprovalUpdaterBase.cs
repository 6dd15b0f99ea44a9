/*
 * Refreshes the ITSM change cached on a server task approval when the approval's check time has
 * passed. Handle ignores events for other providers, then looks up the task's state. A task that
 * is gone, running or completed no longer needs approval, so its approval is completed and saved.
 * Otherwise the expiry calculator decides whether the cached copy is stale, and only then is the
 * change fetched through the subclass's GetChange and saved on the approval.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Time;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates
{
    abstract class ApprovalUpdaterBase : IHandleDomainEvent<ServerTaskApprovalCheckTimeHasPassedDomainEvent>
    {
        readonly IReadOnlyDocumentStore<ServerTask, string> serverTaskStore;
        readonly IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore;
        readonly ISystemLog logger;
        readonly IApprovalExpiryCalculator expiryCalculator;
        readonly IClock clock;
        readonly IItsmProviderDescriptor providerDescriptor;

        protected ApprovalUpdaterBase(
            IReadOnlyDocumentStore<ServerTask, string> serverTaskStore,
            IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore,
            ISystemLog logger,
            IApprovalExpiryCalculator expiryCalculator,
            IClock clock,
            IItsmProviderDescriptor providerDescriptor)
        {
            this.serverTaskStore = serverTaskStore;
            this.serverTaskApprovalStore = serverTaskApprovalStore;
            this.logger = logger;
            this.expiryCalculator = expiryCalculator;
            this.clock = clock;
            this.providerDescriptor = providerDescriptor;
        }
        protected ApprovalProviderId ProviderId => providerDescriptor.ProviderId;

        protected abstract Task<Change> GetChange(ServerTaskApproval serverTaskApproval, CancellationToken cancellationToken);

        public async Task Handle(ServerTaskApprovalCheckTimeHasPassedDomainEvent evt, CancellationToken cancellationToken)
        {
            if (!IsEventForProvider(evt))
            {
                return;
            }

            // The state is cast to a nullable before FirstOrDefaultAsync, so a missing task yields
            // null rather than the enum's default value, and NoLongerRequiresApproval treats null
            // as not needing approval.
            var serverTaskState = await serverTaskStore.Query().Where(t => t.Id == evt.ServerTaskApproval.ServerTaskId.Value).Select(t => (ServerTaskState?)t.State).FirstOrDefaultAsync(cancellationToken);
            if (NoLongerRequiresApproval(serverTaskState))
            {
                evt.ServerTaskApproval.Complete();
                await serverTaskApprovalStore.Update(evt.ServerTaskApproval, cancellationToken);
                return;
            }

            var now = clock.GetUtcTime();
            if (await expiryCalculator.IsExpired(evt.ServerTaskApproval, now, cancellationToken))
            {
                await UpdateCachedChange(evt.ServerTaskApproval, now, cancellationToken);
            }
        }

        async Task UpdateCachedChange(ServerTaskApproval serverTaskApproval, DateTimeOffset now, CancellationToken cancellationToken)
        {
            try
            {
                // We set the last modified date here to ensure we don't update the change too often in the case of errors
                serverTaskApproval.LastModifiedTime = now;
                var change = await GetChange(serverTaskApproval, cancellationToken);
                // A null change means the provider has no record of this change number; it is
                // counted as a failed update and UpdateCachedChange is not called.
                if (change == null)
                {
                    logger.Warn($"{serverTaskApproval.Change.Number} cannot be found in remote {serverTaskApproval.ApprovalProviderId.Value} service.");
                    serverTaskApproval.TrackFailedCacheUpdate();
                    return;
                }

                serverTaskApproval.UpdateCachedChange(change);
            }
            // Care factor very high. Ensuring this brittle logic doesn't kill the handler
            catch (Exception ex)
            {
                serverTaskApproval.TrackFailedCacheUpdate();
                logger.Error(ex);
            }
            finally
            {
                // Runs on every path, including the null-change return and a caught exception, so
                // the new LastModifiedTime and any failure tracking are always stored.
                await serverTaskApprovalStore.Update(serverTaskApproval, cancellationToken);
            }
        }

        bool NoLongerRequiresApproval(ServerTaskState? serverTaskState)
        {
            // Running tasks count too, so once a task starts its approval is no longer refreshed.
            return !serverTaskState.HasValue || serverTaskState.Value.IsCompleted() || serverTaskState.Value.IsRunning();
        }

        bool IsEventForProvider(ServerTaskApprovalCheckTimeHasPassedDomainEvent evt)
        {
            return evt.ServerTaskApproval.ApprovalProviderId == ProviderId;
        }
    }
}
