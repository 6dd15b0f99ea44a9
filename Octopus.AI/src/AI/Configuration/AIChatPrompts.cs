using Octopus.AI.Features.RecoveryAgent;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.AI.Configuration;

/// <summary>
/// The prompts the recovery agent sends: the system prompt that RecoveryAgentPromptBuilder
/// assembles, and the user's request.
/// </summary>
public static class AIChatPrompts
{
    public static readonly string RecoveryAgentSystemPrompt = RecoveryAgentPromptBuilder.Build();

    public static string DefaultUserPrompt(ServerTaskId serverTaskId) => $"Can you please analyse the logs of the failed server task {serverTaskId} and help me resolve the failure?";
}
