/*
 * Serves the ITSM change-service contract from stored server task approvals rather than from an
 * external change system. Lookups query the read-only approval store by approval id, change number
 * or approval summary, and return the Change embedded in each matching approval. Creating a change
 * persists nothing and only returns a new pending Change. Work notes are dropped, and approved
 * standard changes are either refused or reported as not completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.OctopusApprovals.Model;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.OctopusApprovals.Client
{
    public class OctopusApprovalsChangeService : IItsmChangeService<OctopusApprovalsCreateChangeRequest>
    {
        private readonly ISystemLog systemLog;
        private readonly IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore;

        public OctopusApprovalsChangeService(
            ISystemLog systemLog,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore
        )
        {
            this.systemLog = systemLog;
            this.serverTaskApprovalStore = serverTaskApprovalStore;
        }

        /// <summary>
        /// Matches the identifier against the approval's ApprovalId, not the Change's own id; when
        /// no approval matches, the null-conditional yields null instead of throwing.
        /// </summary>
        public async Task<Change?> Get(string changeIdentifier, CancellationToken ctx) =>
            (await serverTaskApprovalStore.Query().FirstOrDefaultAsync(sta => sta.ApprovalId == changeIdentifier, ctx))?.Change;

        /// <summary>
        /// Takes the first match only, so if several approvals share a change number, which Change
        /// comes back depends on the store's query order.
        /// </summary>
        public async Task<Change?> GetByChangeNumber(string changeNumber, CancellationToken ctx) =>
            (await serverTaskApprovalStore.Query().FirstOrDefaultAsync(sta => sta.Change.Number == changeNumber, ctx))?.Change;

        public async Task<IEnumerable<Change?>> GetMany(IEnumerable<string> changeNumbers, CancellationToken ctx)
        {
            var changes = new List<Change>();
            // Runs one store query per number, in sequence. Numbers with no approval are skipped,
            // and a repeated number adds its Change again. For example, ["A","A","X"] with only A
            // stored gives two entries.
            foreach (var changeNumber in changeNumbers)
            {
                var serverTaskApproval = await GetByChangeNumber(changeNumber, ctx);
                if (serverTaskApproval is not null)
                {
                    changes.Add(serverTaskApproval);
                }
            }
            return changes;
        }

        /// <summary>
        /// Stores nothing; it only builds a Change with a new GUID identifier, pending its
        /// approvals.
        /// </summary>
        public async Task<Change> Create(OctopusApprovalsCreateChangeRequest change, CancellationToken ctx)
        {
            await Task.CompletedTask;
            // A new GUID is drawn on every call, so two calls for the same request give two
            // Changes with different identifiers.
            return new Change(Guid.NewGuid().ToString(), change.ChangeNumber, change.Description, ChangeRequestApprovalState.Pending, true);
        }

        /// <summary>
        /// Matches ApprovalSummary by exact equality, loads every match, then projects each to its
        /// Change; an empty list comes back when nothing matches.
        /// </summary>
        public async Task<IEnumerable<Change>> FindByTitle(string title, CancellationToken ctx) => (await serverTaskApprovalStore.Query().Where(sta => sta.ApprovalSummary == title).ToListAsync(ctx)).Select(x => x.Change);

        public Task AddWorkNote(string changeIdentifier, string note, CancellationToken ctx)
        {
            // The note is discarded and the task completes at once.
            return Task.CompletedTask;
        }
        
        public async Task<Change> CreateApprovedStandardChange(OctopusApprovalsCreateChangeRequest change, CancellationToken ctx)
        {
            await Task.CompletedTask;
            // Because the method is async, the exception is carried by the returned task, so
            // callers see it when awaiting rather than at the call.
            throw new NotSupportedException("Approved standard changes are not supported by Octopus Approvals");
        }

        public async Task<bool> TryCompleteApprovedStandardChange(string changeIdentifier, CancellationToken ctx, bool transitionToClosed = false)
        {
            await Task.CompletedTask;
            // Returns false whatever the identifier or transitionToClosed.
            return false;
        }
    }
}
