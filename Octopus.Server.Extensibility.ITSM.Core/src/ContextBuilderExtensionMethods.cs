/*
 * Turns a server task into an ITSM execution context. It deserialises the task's JSON arguments
 * into the argument type that matches the task and passes the resulting id to the context builder.
 * The task name alone picks the branch: "RunbookRun" reads runbook run arguments, and every other
 * name is treated as a deployment. Both branches use one serializer, configured here with a
 * private-member contract resolver and a tiny type converter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Features.ServerTasks.TaskArguments;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Orchestration.ServerTasks.Deploy;
using Octopus.TinyTypes.Json;

namespace Octopus.Server.Extensibility.ITSM.Core;

internal static class ContextBuilderExtensionMethods
{
    public static async Task<TContext> CreateContext<TContext>(this IItsmContextBuilder<TContext> contextBuilder, ServerTask task, CancellationToken cancellationToken) where TContext : ItsmExecutionContext
    {
        // A new serializer is built on every call and passed to whichever branch runs.
        var serializer = JsonSerializer.Create(
            new JsonSerializerSettings()
            {
                ContractResolver = new PrivateMemberContractResolver(),
                Converters = { new TinyTypeJsonConverter() }
            }
        );

        TContext context;
        // The comparison is exact and case-sensitive, so any task with another name takes the
        // deployment path and must carry deployment arguments.
        if (task.Name == "RunbookRun")
            context = await CreateRunbookRunContext(contextBuilder, task, serializer, cancellationToken);
        else
            context = await CreateDeploymentContext(contextBuilder, task, serializer, cancellationToken);

        return context;
    }

    static async Task<TContext> CreateRunbookRunContext<TContext>(IItsmContextBuilder<TContext> contextBuilder, ServerTask task, JsonSerializer serializer, CancellationToken cancellationToken) where TContext : ItsmExecutionContext
    {
        // A direct cast, so a result that is not RunbookRunTaskArguments throws
        // InvalidCastException instead of yielding null.
        var runbookRunArguments = (RunbookRunTaskArguments)task.Arguments.ToObject(typeof(RunbookRunTaskArguments), serializer);
        var context = await contextBuilder.Create(runbookRunArguments.RunbookRunId, cancellationToken);
            
        return context;
    }

    static async Task<TContext> CreateDeploymentContext<TContext>(IItsmContextBuilder<TContext> contextBuilder, ServerTask task, JsonSerializer serializer, CancellationToken cancellationToken) where TContext : ItsmExecutionContext
    {
        var deploymentArguments = (DeploymentTaskArguments)task.Arguments.ToObject(typeof(DeploymentTaskArguments), serializer);
        var context = await contextBuilder.Create(deploymentArguments.DeploymentId, cancellationToken);
            
        return context;
    }
}
