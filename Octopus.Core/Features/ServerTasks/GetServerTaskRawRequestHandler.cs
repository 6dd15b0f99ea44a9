/*
 * Renders a task's log, found through the task's correlation id, as one text named after the task
 * id with a ".log" suffix.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Diagnostics;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.ServerTasks;

/// <summary>
/// The task's log as text, a line an entry ("Error    | message"), each block opened by its name.
/// </summary>
public class GetServerTaskRawRequestHandler(IReadOnlyDocumentStore<ServerTask, string> serverTasks, TaskLogFactory taskLogs) : IHandleRequest<GetServerTaskRawRequest, GetServerTaskRawResponse>
{
    public async Task<GetServerTaskRawResponse> Handle(GetServerTaskRawRequest request, CancellationToken cancellationToken)
    {
        var task = await serverTasks.GetAsync(request.ServerTaskId.Value, cancellationToken);
        // Each named block gets a heading line in category "Info". Every category is left-aligned
        // and padded to 8 characters. An entry's error, if it has one, follows its message on the
        // next line.
        var lines = taskLogs.LogAndBlocks(task.GetCorrelationId())
            .SelectMany(log => (log.Name is null ? [] : new[] { $"{"Info",-8} | {log.Name}" })
                .Concat(log.Entries.Select(e => $"{e.Category,-8} | {e.Message}{(e.Error is null ? "" : Environment.NewLine + e.Error)}")));
        // Lines are joined with the platform newline, with none after the last.
        return new GetServerTaskRawResponse(string.Join(Environment.NewLine, lines), $"{task.Id}.log");
    }
}
