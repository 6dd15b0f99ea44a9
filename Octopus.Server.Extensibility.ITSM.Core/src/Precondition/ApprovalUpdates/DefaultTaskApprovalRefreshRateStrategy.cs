/*
 * Picks a refresh interval from the time left before a task's queue time: over 5 minutes gives 2
 * minutes, over 2 gives 1, anything else, including negative, 5 seconds.
 */
using System;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates
{
    class DefaultTaskApprovalRefreshRateStrategy : ITaskApprovalRefreshRateStrategy
    {
        public TimeSpan GetRateFor(TimeSpan timeToEpoch)
        {
            return timeToEpoch > TimeSpan.FromMinutes(5) 
                ? TimeSpan.FromMinutes(2)
                : timeToEpoch > TimeSpan.FromMinutes(2) 
                    ? TimeSpan.FromMinutes(1) 
                    : TimeSpan.FromSeconds(5);
        }
    }
}
