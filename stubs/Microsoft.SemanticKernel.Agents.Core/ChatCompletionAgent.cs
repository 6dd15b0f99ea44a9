// Stand-in for Semantic Kernel's agents package (not served): an agent that answers through the
// kernel's chat-completion service, with its instructions as the system message and the thread's
// history as the conversation.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel.ChatCompletion;

namespace Microsoft.SemanticKernel.Agents;

public sealed class ChatCompletionAgent
{
    public Kernel Kernel { get; init; } = new();
    public ILoggerFactory? LoggerFactory { get; init; }
    public string? Instructions { get; init; }

    /// <summary>
    /// Streams the answer to the message. The messages that automatic function calling adds on
    /// the way (the calls and their results) are passed to OnIntermediateMessage and kept in the
    /// thread, followed by the whole answer.
    /// </summary>
    public async IAsyncEnumerable<AgentResponseItem<StreamingChatMessageContent>> InvokeStreamingAsync(
        ChatMessageContent message,
        ChatHistoryAgentThread thread,
        AgentInvokeOptions? options = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        thread.History.Add(message);
        var history = new ChatHistory();
        if (!string.IsNullOrEmpty(Instructions))
            history.AddSystemMessage(Instructions);
        history.AddRange(thread.History);

        var chatCompletion = Kernel.GetRequiredService<IChatCompletionService>();
        var settings = options?.KernelArguments?.ExecutionSettings?.Values.FirstOrDefault();
        var seen = history.Count;
        var answer = new StringBuilder();
        await foreach (var chunk in chatCompletion.GetStreamingChatMessageContentsAsync(history, settings, Kernel, cancellationToken))
        {
            for (; seen < history.Count; seen++)
                await Intermediate(history[seen]);
            answer.Append(chunk.Content);
            yield return new AgentResponseItem<StreamingChatMessageContent>(chunk, thread);
        }

        for (; seen < history.Count; seen++)
            await Intermediate(history[seen]);
        thread.History.AddAssistantMessage(answer.ToString());

        async System.Threading.Tasks.Task Intermediate(ChatMessageContent content)
        {
            thread.History.Add(content);
            if (options?.OnIntermediateMessage is { } onIntermediateMessage)
                await onIntermediateMessage(content);
        }
    }
}
