/*
 * Declares asynchronous callbacks through which a recovery agent run reports analytics: tool
 * invocations, token counts, stream completion, the user and task that triggered the run, the
 * model's finish reason and errors. Every member returns a Task and takes a cancellation token, so
 * implementations may do I/O.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.AI.Features.RecoveryAgent;

public interface IRecoveryAgentAnalyticsObserver
{
    Task OnToolCall(string pluginName, string functionName, IDictionary<string, object> arguments, CancellationToken cancellationToken);

    /// <summary>
    /// Each count is nullable, so a missing figure can be passed as null rather than as zero.
    /// </summary>
    Task OnTokenUsage(
        int? inputTokenCount,
        int? outputTokenCount,
        int? totalTokenCount,
        CancellationToken cancellationToken);
    Task OnStreamComplete(CancellationToken cancellationToken);

    Task OnAgentTriggered(
        UserId userId,
        SpaceId spaceId,
        ServerTaskId serverTaskId,
        ProjectId contextProjectId,
        bool retry,
        CancellationToken cancellationToken);

    Task OnFinishReason(string finishReason, CancellationToken cancellationToken);

    Task OnError(
        Exception exception,
        bool isRateLimitError,
        CancellationToken cancellationToken);
}
