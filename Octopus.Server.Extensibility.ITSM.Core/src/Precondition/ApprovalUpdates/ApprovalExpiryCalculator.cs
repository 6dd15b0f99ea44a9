/*
 * Decides whether a server task approval's cached data is due for a refresh. The rate strategy
 * turns the time left before the task's queue time into a refresh interval, and the approval
 * expires once that interval has passed since its LastModifiedTime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates
{
    class ApprovalExpiryCalculator : IApprovalExpiryCalculator
    {
        readonly IDocumentStore<ServerTask, string> serverTaskStore;
        readonly ITaskApprovalRefreshRateStrategy rateStrategy;

        public ApprovalExpiryCalculator(IDocumentStore<ServerTask, string> serverTaskStore, ITaskApprovalRefreshRateStrategy rateStrategy)
        {
            this.serverTaskStore = serverTaskStore;
            this.rateStrategy = rateStrategy;
        }

        public async Task<bool> IsExpired(ServerTaskApproval approval, DateTimeOffset now, CancellationToken cancellationToken)
        {
            // An approval never modified counts as expired, so its first check always refreshes.
            if (!approval.LastModifiedTime.HasValue)
            {
                return true;
            }

            var task = await serverTaskStore.GetAsync(approval.ServerTaskId.Value, cancellationToken);
            var updateInterval = CalculateUpdateInterval(now, task.QueueTime);
            // With a 2-minute interval and LastModifiedTime 12:00, the approval expires at 12:02.
            var expiryTime = approval.LastModifiedTime.Value + updateInterval;

            return now >= expiryTime;
        }

        TimeSpan CalculateUpdateInterval(DateTimeOffset now, DateTimeOffset taskScheduledTime)
        {
            // This is negative once the queue time has passed: queued 10:00, now 10:03, gives
            // minus three minutes.
            var timeToEpoch = taskScheduledTime - now;
            return rateStrategy.GetRateFor(timeToEpoch);
        }
    }
}
