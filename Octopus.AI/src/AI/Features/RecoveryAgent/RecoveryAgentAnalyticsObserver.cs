/*
 * Turns each recovery agent event into one line in the server's log. Each handler writes
 * synchronously and returns an already completed task. Errors go out as warnings with their
 * exception, and all other events go out at information level through the shared Log helper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;
using Serilog;

namespace Octopus.AI.Features.RecoveryAgent;

/// <summary>
/// Records the recovery agent's analytics in the server's log.
/// </summary>
public class RecoveryAgentAnalyticsObserver(ILogger logger) : IRecoveryAgentAnalyticsObserver
{
    /// <summary>
    /// Only the plugin and function names are logged; the call's arguments are not written.
    /// </summary>
    public Task OnToolCall(string pluginName, string functionName, IDictionary<string, object> arguments, CancellationToken cancellationToken)
        => Log("Recovery Agent called {PluginName}.{FunctionName}", pluginName, functionName);

    /// <summary>
    /// Any of the counts may be null, and a null count is written into the message as such.
    /// </summary>
    public Task OnTokenUsage(int? inputTokenCount, int? outputTokenCount, int? totalTokenCount, CancellationToken cancellationToken)
        => Log("Recovery Agent used {InputTokenCount} input, {OutputTokenCount} output, {TotalTokenCount} total tokens", inputTokenCount, outputTokenCount, totalTokenCount);

    public Task OnStreamComplete(CancellationToken cancellationToken)
        => Log("Recovery Agent stream completed");

    public Task OnAgentTriggered(UserId userId, SpaceId spaceId, ServerTaskId serverTaskId, ProjectId contextProjectId, bool retry, CancellationToken cancellationToken)
        => Log("Recovery Agent triggered by {UserId} for {ServerTaskId} in {SpaceId} ({ProjectId}), retry: {Retry}", userId, serverTaskId, spaceId, contextProjectId, retry);

    public Task OnFinishReason(string finishReason, CancellationToken cancellationToken)
        => Log("Recovery Agent finished: {FinishReason}", finishReason);

    /// <summary>
    /// Logged at warning with the exception attached, so its stack trace reaches the log along with
    /// the rate-limit flag.
    /// </summary>
    public Task OnError(Exception exception, bool isRateLimitError, CancellationToken cancellationToken)
    {
        logger.Warning(exception, "Recovery Agent failed, rate limited: {IsRateLimitError}", isRateLimitError);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The values go straight to Serilog's message template, so their order must match the
    /// template's placeholders.
    /// </summary>
    Task Log(string messageTemplate, params object?[] values)
    {
        logger.Information(messageTemplate, values);
        return Task.CompletedTask;
    }
}
