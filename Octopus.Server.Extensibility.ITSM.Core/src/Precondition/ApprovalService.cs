/*
 * Turns the approval record stored for a server task into a deploy decision. IsApproved is the
 * entry point. It queries the document store for a record matching both the task id and this
 * instance's provider id, and logs what it found. If there is no record, it returns Wait.
 * Otherwise it hands the record's change request to the calculator, which decides the action and
 * metadata. The provider descriptor passed by the derived class limits every lookup to that one
 * provider.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public abstract class ApprovalService : IApprovalService
{
    readonly IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore;
    private readonly ISystemLog systemLog;
    readonly ICanDeployCalculator canDeployCalculator;
    readonly IItsmProviderDescriptor providerDescriptor;

    protected ApprovalService(
        IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
        ISystemLog systemLog,
        ICanDeployCalculator canDeployCalculator,
        IItsmProviderDescriptor providerDescriptor)
    {
        this.serverTaskApprovalDocumentStore = serverTaskApprovalDocumentStore;
        this.systemLog = systemLog;
        this.canDeployCalculator = canDeployCalculator;
        this.providerDescriptor = providerDescriptor;
    }

    /// <summary>
    /// The result is never null. When no record exists, Action is Wait and both Change and Metadata
    /// are null.
    /// </summary>
    public async Task<ApprovalCheckResult> IsApproved(ServerTaskId serverTaskId, CancellationToken ctx)
    {
        var change = await InProgressExistingApproval(serverTaskId, ctx);

        LogVerboseMessage(change == null
            ? "No Change Request available, waiting"
            : $"Successfully found change request {change.Number}");

        return BuildApprovalCheckResult(change);
    }

    private async Task<Change?> InProgressExistingApproval(ServerTaskId serverTaskId, CancellationToken ctx)
    {
        // When a record is found, two verbose lines are logged: one here and one in IsApproved.
        var serverTaskApproval = await TryFindExistingServerTaskApproval(serverTaskId, ctx);
        if (serverTaskApproval is null)
        {
            return null;
        }

        var change = serverTaskApproval.Change;
        LogVerboseMessage($"Found existing change request '{change.Number}'");
        return change;
    }

    Task<ServerTaskApproval?> TryFindExistingServerTaskApproval(ServerTaskId taskId, CancellationToken ctx)
    {
        // Returns null when nothing matches. If several records match, the first one the store
        // yields is used. The query has no explicit ordering.
        return serverTaskApprovalDocumentStore.Query()
            .Where(a => a.ServerTaskId == taskId && a.ApprovalProviderId == providerDescriptor.ProviderId)
            .FirstOrDefaultAsync(ctx);
    }

    private ApprovalCheckResult BuildApprovalCheckResult(Change? change)
    {
        if (change is null)
        {
            // The calculator is skipped here, so a missing record always means Wait rather than
            // Terminate.
            return new ApprovalCheckResult(CanDeployResponseAction.Wait, null, null);
        }

        // Action and Metadata come from the calculator unchanged. Only the change is added from
        // the record.
        var checkResult = canDeployCalculator.Calculate(change);

        return new ApprovalCheckResult(checkResult.Action, change, checkResult.Metadata);
    }

    /// <summary>
    /// CallerMemberName fills in caller, so a call from IsApproved logs as
    /// "ApprovalService.IsApproved: &lt;message&gt;".
    /// </summary>
    private void LogVerboseMessage(string message, [CallerMemberName] string caller = "")
    {
        systemLog.Verbose($"{nameof(ApprovalService)}.{caller}: {message}");
    }
}
