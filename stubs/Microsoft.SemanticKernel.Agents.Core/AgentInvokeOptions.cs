// Stand-in for Semantic Kernel's agents package (not served): the options of one agent invocation.
using System;
using System.Threading.Tasks;

namespace Microsoft.SemanticKernel.Agents;

public sealed class AgentInvokeOptions
{
    public KernelArguments? KernelArguments { get; init; }

    /// <summary>Called with each message the agent produces before its answer, such as function calls and results.</summary>
    public Func<ChatMessageContent, Task>? OnIntermediateMessage { get; init; }
}
