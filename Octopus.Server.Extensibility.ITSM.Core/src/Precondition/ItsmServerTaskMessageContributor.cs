/*
 * Adds at most one ITSM approval status message to a server task's list of status messages. The
 * task must first pass a cheap name and extension-enabled check. A context is then built, and the
 * task is skipped unless that context requires approval. Next the approval service is asked for
 * the task's approval state, and the result is rendered as markdown. If the approval query or the
 * rendering fails, the failure is logged and returned as an error message rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTasks;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

abstract class ItsmServerTaskMessageContributor<TContext> : IContributeServerTaskStatusMessages
    where TContext : ItsmExecutionContext
{
    readonly IExtensionConfigurationStore configStore;
    readonly IItsmContextBuilder<TContext> contextBuilder;
    readonly IApprovalService approvalService;
    readonly IServerTaskStatusMessageGenerator messageGenerator;
    readonly ISystemLog systemLog;

    protected ItsmServerTaskMessageContributor(
        IExtensionConfigurationStore configStore,
        IItsmContextBuilder<TContext> contextBuilder,
        IApprovalService approvalService,
        IServerTaskStatusMessageGenerator messageGenerator,
        ISystemLog systemLog)
    {
        this.configStore = configStore;
        this.contextBuilder = contextBuilder;
        this.approvalService = approvalService;
        this.messageGenerator = messageGenerator;
        this.systemLog = systemLog;
    }

    /// <summary>
    /// Yields nothing when no message applies, so callers see an empty sequence rather than a null
    /// item.
    /// </summary>
    public async IAsyncEnumerable<ServerTaskStatusMessage?> ContributeTaskStatusMessages(
        ServerTask task,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var serverTaskStatusMessage = await GetServerTaskStatusMessages(task, cancellationToken);
        if (serverTaskStatusMessage != null)
        {
            yield return serverTaskStatusMessage;
        }
    }

    async Task<ServerTaskStatusMessage?> GetServerTaskStatusMessages(ServerTask task, CancellationToken cancellationToken)
    {
        // Checked before building a context, so unrelated tasks or a disabled extension cost no
        // store or provider work.
        if (!TaskMayRequireApproval(task))
        {
            return null;
        }

        var context = await contextBuilder.CreateContext(task, cancellationToken);
        if (!context.RequiresApproval)
        {
            return null;
        }

        // Only the approval query and markdown generation are guarded. Exceptions thrown while
        // building the context reach the caller.
        try
        {
            var approvalCheckResult = await approvalService.IsApproved(context.ServerTaskId, cancellationToken);
            return messageGenerator.GenerateMarkdown(approvalCheckResult);
        }
        catch(Exception e)
        {
            systemLog.Error(e);
            // The exception text is shown to the user as the message body.
            return new ServerTaskStatusMessage
            {
                Title = "Failed to get Change Request",
                Message = e.Message,
                Category = ServerTaskMessageCategory.Error
            };
        }
    }

    bool TaskMayRequireApproval(ServerTask task)
    {
        // The name must equal "Deploy" or "RunbookRun" exactly, with case sensitivity. Because of
        // &&, the config store is only read for matching names.
        return ItsmExecutionContext.TasksThatMayRequireApproval.Contains(task.Name) && configStore.GetIsEnabled();
    }
}
