// Stand-in for the script runner that the server sends each step's command to (a machine the server
// commands, not rebuilt here): it records each command it is sent, with the server task and the target
// it is for, and runs none.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

namespace ScriptRunnerStandIn;

public class ScriptRunner
{
    readonly ConcurrentQueue<(string TaskId, string? TargetName, IActionHandlerCommand Command)> sent = new();

    /// <summary>The commands sent, in the order they came.</summary>
    public IReadOnlyCollection<(string TaskId, string? TargetName, IActionHandlerCommand Command)> Sent => sent;

    public void Send(string taskId, string? targetName, IActionHandlerCommand command) => sent.Enqueue((taskId, targetName, command));
}
