// Stand-in for Semantic Kernel's agents package (not served): one item of an agent's answer, with
// the thread it belongs to.
namespace Microsoft.SemanticKernel.Agents;

public sealed class AgentResponseItem<TMessage>(TMessage message, ChatHistoryAgentThread thread)
{
    public TMessage Message { get; } = message;
    public ChatHistoryAgentThread Thread { get; } = thread;
}
