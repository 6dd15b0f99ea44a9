/*
 * Decides asynchronously whether a server task approval has expired at a given moment.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;

interface IApprovalExpiryCalculator
{
    Task<bool> IsExpired(ServerTaskApproval approval, DateTimeOffset now, CancellationToken cancellationToken);
}
