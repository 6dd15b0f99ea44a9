/*
 * Works out the approval state of a change request attached to a server task from the Approval
 * records filed against it. GetChange loads the task's project and environment, gathers approvals,
 * resolves the approval policy for that pair, and turns the per-status counts into a Rejected,
 * Approved or Pending Change. Approvals are sought first under the given ServerTaskApproval's own
 * id, then under each ServerTaskApproval whose ApprovalId equals the change's Id. The base class
 * receives the stores, log, expiry calculator, clock and provider descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Approvals;
using Octopus.Core.Model.Approvals;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;
using Octopus.Time;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

class OctopusApprovalsApprovalUpdater : ApprovalUpdaterBase
{
    readonly IReadOnlyDocumentStore<ServerTask, string> serverTaskStore;
    /// <summary>
    /// Held as read-only here although the constructor takes a writable store; this class only
    /// queries it.
    /// </summary>
    readonly IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore;
    readonly IReadOnlyDocumentStore<Approval, ApprovalId> approvalStore;
    readonly IReadOnlyDocumentStore<Project, string> projectStore;
    readonly IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentStore;
    readonly IApprovalPolicyResolver approvalPolicyResolver;

    public OctopusApprovalsApprovalUpdater(
        IReadOnlyDocumentStore<ServerTask, string> serverTaskStore,
        IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore,
        ISystemLog logger,
        IApprovalExpiryCalculator expiryCalculator,
        IClock clock,
        OctopusApprovalsProviderDescriptor providerDescriptor,
        IReadOnlyDocumentStore<Approval, ApprovalId> approvalStore,
        IReadOnlyDocumentStore<Project, string> projectStore,
        IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentStore,
        IApprovalPolicyResolver approvalPolicyResolver) : base(serverTaskStore,
        serverTaskApprovalStore,
        logger,
        expiryCalculator,
        clock,
        providerDescriptor)
    {
        this.serverTaskStore = serverTaskStore;
        this.serverTaskApprovalStore = serverTaskApprovalStore;
        this.approvalStore = approvalStore;
        this.projectStore = projectStore;
        this.environmentStore = environmentStore;
        this.approvalPolicyResolver = approvalPolicyResolver;
    }

    protected override async Task<Change?> GetChange(ServerTaskApproval serverTaskApproval, CancellationToken cancellationToken)
    {
        // Projects just the two ids, and reads a list rather than a single item so that a missing
        // task and duplicate matches are both caught by the count check below.
        var serverTask = await serverTaskStore.Query().Where(t => t.Id == serverTaskApproval.ServerTaskId.Value)
            .Select(t => new
            {
                t.EnvironmentId,
                t.ProjectId
            })
            .ToListAsync(cancellationToken);

        // Anything other than exactly one matching task yields null, so no change is reported.
        if (serverTask.Count != 1)
        {
            return null;
        }

        string? project = serverTask.First().ProjectId?.Value;
        string? environment = serverTask.First().EnvironmentId?.Value;

        // A task lacking either a project or an environment has no policy to resolve, so no change
        // is reported.
        if (project == null || environment == null)
        {
            return null;
        }

        var approvals = await GetApprovals(serverTaskApproval, cancellationToken);

        var projectForApproval = await projectStore.GetAsync(project, cancellationToken);
        var environmentForApproval = await environmentStore.GetAsync(environment, cancellationToken);

        var approvalPolicy = await approvalPolicyResolver.Resolve(projectForApproval, environmentForApproval, cancellationToken);

        // Counts approvals per status, e.g. statuses Approved, Approved, Rejected give Approved 2
        // and Rejected 1.
        var approvalCounts = approvals.GroupBy(a => a.Status)
            .ToDictionary(g => g.Key,
                g => g.Count());

        // The null-forgiving Change! assumes the stored approval carries change details; its
        // number and description are copied into every result.
        Change CreateChange(ChangeRequestApprovalState state) =>
            new Change(serverTaskApproval.ApprovalId, serverTaskApproval.Change!.Number, serverTaskApproval.Change.Description, state, true, null);

        int CountOf(ApprovalStatusType status) => approvalCounts.GetValueOrDefault(status, 0);

        // A single rejection outranks any number of approvals: 3 approved and 1 rejected still
        // gives Rejected.
        if (CountOf(ApprovalStatusType.Rejected) > 0)
        {
            return CreateChange(ChangeRequestApprovalState.Rejected);
        }

        // The comparison is lifted over a nullable minimum, so a null policy makes it false and
        // the result falls to Pending. With a minimum of 2, one approval gives Pending and two
        // give Approved.
        if (CountOf(ApprovalStatusType.Approved) >= approvalPolicy?.MinimumApproversRequired)
        {
            return CreateChange(ChangeRequestApprovalState.Approved);
        }

        return CreateChange(ChangeRequestApprovalState.Pending);
    }

    async Task<IEnumerable<Approval>> GetApprovals(ServerTaskApproval serverTaskApproval, CancellationToken cancellationToken)
    {
        // Approvals filed directly against this task approval take precedence over those found
        // through other linked task approvals.
        var approvals = await GetApprovals(serverTaskApproval.Id, cancellationToken);

        if (approvals.Any())
        {
            return approvals;
        }

        var matchedChange = serverTaskApproval.Change!;

        // Finds every task approval linked to the same change; the first one, in query order, that
        // has any approvals supplies the result.
        var matchedBy = await serverTaskApprovalStore.Query().Where(sta => sta.ApprovalId == matchedChange.Id)
            .ToListAsync(cancellationToken);

        foreach (var by in matchedBy)
        {
            approvals = await GetApprovals(by.Id, cancellationToken);

            if (approvals.Any())
            {
                return approvals;
            }
        }

        // With no approvals anywhere, all counts are zero, so GetChange returns Pending unless the
        // policy minimum is zero or less.
        return Enumerable.Empty<Approval>();
    }

    private async Task<List<Approval>> GetApprovals(ServerTaskApprovalId serverTaskApprovalId, CancellationToken cancellationToken)
    {
        return await approvalStore.Query()
            .Where(a => a.ServerTaskApprovalId == serverTaskApprovalId)
            .ToListAsync(cancellationToken);
    }
}
