/*
 * Writes an audit event after an ITSM change precondition succeeds. CreateAuditLogEntry builds an
 * event in the ChangePreconditionCreatedOk category, scoped to the project's space. It then adds a
 * sentence describing the deployment or runbook run, followed by the approval outcome, and stores
 * the event through IEventStore. The text pieces are appended in a fixed order, so the final
 * message reads as one sentence.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public class ItsmExecutionAuditLogger : IItsmExecutionAuditLogger
{
    private readonly IEventStore eventStore;

    public ItsmExecutionAuditLogger(
        IEventStore eventStore)
    {
        this.eventStore = eventStore;
    }

    public async Task CreateAuditLogEntry(
        ItsmExecutionContext context,
        Change? change,
        CancellationToken cancellationToken)
    {
        var evt = BuildPreconditionCompletedEvent(context, change, cancellationToken);
        await eventStore.StoreAsync(evt, cancellationToken);
    }

    static EventBuilder BuildPreconditionCompletedEvent(ItsmExecutionContext context,
        Change? change,
        CancellationToken cancellationToken)
    {
        var evt = new EventBuilder(EventCategory.ChangePreconditionCreatedOk, context.Project.SpaceId);

        // Only deployments and runbook runs are described. Any other execution throws here, before
        // anything is stored.
        switch (context.Execution)
        {
            case Deployment deployment:
                AppendDeploymentDetails(evt, deployment, context);
                break;
            case RunbookRun runbookRun:
                AppendRunbookDetails(evt, runbookRun, context);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // RequiresApproval from the context is what gets passed in as isChangeControlled.
        AppendChangeControlStatus(context.RequiresApproval, change, context.ApprovalProviderId, evt);

        return evt;
    }

    static void AppendDeploymentDetails(EventBuilder evt, Deployment deployment, ItsmExecutionContext context)
    {
        // Produces text such as "<deployment> of <project> release <version> to <environment>",
        // with each name linked to its id. WithDeploymentId ties the event to the deployment.
        evt.AppendReference(deployment.Name, deployment.Id)
            .Append(" of ")
            .AppendReference(context.Project.Name, context.Project.Id)
            .Append(" release ")
            .AppendReference(context.Release.Version, context.Release.Id)
            .Append(" to ")
            .AppendReference(context.Environment.Name, context.Environment.Id)
            .WithDeploymentId(deployment.Id);
    }

    static void AppendRunbookDetails(EventBuilder evt, RunbookRun runbookRun, ItsmExecutionContext context)
    {
        // Runbook runs have no release segment. The run id is attached through AlsoRelatesTo
        // instead of WithDeploymentId.
        evt.AppendReference(runbookRun.Name, runbookRun.Id)
            .Append(" of ")
            .AppendReference(context.Project.Name, context.Project.Id)
            .Append(" to ")
            .AppendReference(context.Environment.Name, context.Environment.Id)
            .AlsoRelatesTo(runbookRun.Id);
    }

    static void AppendChangeControlStatus(
        bool isChangeControlled,
        Change? change,
        ApprovalProviderId approvalProviderId,
        EventBuilder evt)
    {
        if (isChangeControlled)
        {
            // With change number CHG0001 and provider id P, the text becomes " using 'CHG0001' by
            // 'P'". With no change it becomes " using unspecified approval by 'P'", and the
            // fallback phrase is not quoted.
            var inReferenceTo = change != null ? Quote(change.Number) : "unspecified approval";
            evt.Append(" using " + inReferenceTo);
            evt.Append(" by " + Quote(approvalProviderId.Value));
        }
        else
        {
            // Without approval the sentence ends here with a full stop, and no provider is named.
            evt.Append(" did not require approval.");
        }
    }

    static string Quote(string value)
    {
        // Wraps the value in single quotes without escaping. A null value concatenates as empty
        // and yields "''".
        return "'" + value + "'";
    }
}
