/*
 * Maps a timeToEpoch span to a refresh interval for task approvals.
 */
using System;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;

interface ITaskApprovalRefreshRateStrategy
{
    TimeSpan GetRateFor(TimeSpan timeToEpoch);
}
