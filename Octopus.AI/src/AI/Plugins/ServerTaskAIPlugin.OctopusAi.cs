/*
 * Exposes a get_server_task_raw function that fetches a server task's raw log through the mediator
 * and returns it with verbose lines removed, keeping the preferred file name.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Ai.Plugins;

public class ServerTaskAIPlugin : IAIPlugin
{
    private readonly IMediator mediator;
    private const string Name = "get_server_task_raw";

    public ServerTaskAIPlugin(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [KernelFunction(Name), Description("Given a server task Id, retrieves the complete logs for the server task.")]
    public async Task<GetServerTaskRawResponse> Invoke(string serverTaskId, CancellationToken cancellationToken)
    {
        var request = new GetServerTaskRawRequest(serverTaskId.ToServerTaskId());
        var details = await mediator.Request(request, cancellationToken);

        // The log is split on Environment.NewLine. Lines of 21 characters or fewer are always
        // kept. A longer line is dropped when the 10 characters starting at index 11 equal
        // "Verbose  |", so a 40-character line with that text at index 11 is removed.
        var filteredContents = details.Contents.Split(Environment.NewLine)
                .Where(line =>
                {
                    if (line.Length <= 21)
                    {
                        return true;
                    }

                    return line.Substring(11, 10) != "Verbose  |";
                })
                .ToArray();

        return new GetServerTaskRawResponse(string.Join(Environment.NewLine, filteredContents), details.PreferredFileName);
    }
}
