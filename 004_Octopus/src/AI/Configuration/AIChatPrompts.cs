using Octopus.AI.Features.RecoveryAgent;

namespace Octopus.AI.Configuration;

/// <summary>
/// The prompts the recovery agent sends: the system prompt that RecoveryAgentPromptBuilder
/// assembles, and the user's request.
/// </summary>
public static class AIChatPrompts
{
    public static readonly string RecoveryAgentSystemPrompt = RecoveryAgentPromptBuilder.Build();

    public const string DefaultUserPrompt = "Can you please analyse the logs of the failed server task and help me resolve the failure?";
}
