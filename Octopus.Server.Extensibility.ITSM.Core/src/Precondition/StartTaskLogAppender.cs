/*
 * Adds a line to a starting task's log naming the change request that approved it. The line is
 * written only when the execution requires approval. The approval record is found by matching both
 * the task id and the context's approval provider id. A missing record raises
 * ServerTaskApprovalMissingException instead of writing the line.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition
{
    public class StartTaskLogAppender<TContextType> : IStartTaskLogAppender where TContextType : ItsmExecutionContext
    {
        private readonly IItsmContextBuilder<TContextType> contextBuilder;
        private readonly IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore;
        /// <summary>
        /// Caller-supplied name used only in the log line.
        /// </summary>
        private readonly string approvalProviderName;

        public StartTaskLogAppender(IItsmContextBuilder<TContextType> contextBuilder,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore, string approvalProviderName)
        {
            this.contextBuilder = contextBuilder;
            this.serverTaskApprovalDocumentStore = serverTaskApprovalDocumentStore;
            this.approvalProviderName = approvalProviderName;
        }

        public async Task AppendToTaskLog(IExecution execution, ITaskLog taskLog, CancellationToken ctx)
        {
            // Builds the context from the execution rather than from a ServerTask.
            var context = await contextBuilder.Create(execution, ctx);
            if (context.RequiresApproval)
            {
                var taskId = execution.TaskId.ToServerTaskId();
                // Both filters must match. If several records match, FirstOrDefaultAsync returns
                // one of them with no ordering applied.
                var approval = await serverTaskApprovalDocumentStore.Query()
                    .Where(a => a.ServerTaskId == taskId && a.ApprovalProviderId == context.ApprovalProviderId)
                    .FirstOrDefaultAsync(ctx);
                // A missing record is an error carrying the provider id, execution id and
                // description.
                var serverTaskApproval = approval ??
                                         throw new ServerTaskApprovalMissingException(context.ApprovalProviderId, context.ExecutionId, context.ExecutionDescription);

                // For example, description "Deploy A" with provider "P" and change CR1 logs
                // "Deploy A approved by P change request 'CR1'".
                taskLog.Info($"{context.ExecutionDescription} approved by {approvalProviderName} change request '{serverTaskApproval.Change.Number}'");
            }
        }
    }
}
