/*
 * Streams a model-written summary of a failed deployment as markdown text fragments.
 * DiagnoseDeploymentFailure builds a user prompt naming the server task and hands it to Chat. Chat
 * creates a ChatCompletionAgent over a kernel that holds the server task and variable name
 * plugins, using the fixed system prompt plus context metadata as its instructions. InvokeAgent
 * sends the prompt with automatic function choice, so the model can call get_server_task_raw to
 * fetch the log itself. It yields each streamed text fragment and logs finish reasons and token
 * usage; no request is sent until the caller enumerates the returned sequence.
 */
#pragma warning disable SKEXP0110

using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Agents;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using OpenAI.Chat;
using Octopus.Ai.Plugins;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Serilog;
using Serilog.Extensions.Logging;

namespace Octopus.Ai.Features.RecoveryAgent;

public class RecoveryAgent
{
    /// <summary>
    /// Activities from this source are only recorded when a listener is subscribed to the
    /// "Octopus.Ai" name.
    /// </summary>
    private static readonly ActivitySource ActivitySource = new("Octopus.Ai");

    private readonly ILogger logger;
    private readonly Kernel kernel;

    /// <summary>
    /// The instructions bar the model from asking follow-up questions and require the response to
    /// open with the "# Deployment Failure Summary" heading.
    /// </summary>
    private const string SystemPrompt = """
                                        You are an expert devops engineer providing information to people less technical than yourself. Your responsibility is to summarize complex deployment logs produced by Octopus Deploy in a way that help people understand the main results of the deployment. If anything has gone wrong in the deployment, you are to call out what has gone wrong clearly by repeating the log lines where something occurred, and providing guidance as to how the problem might be rectified. You cannot ask for additional information or further prompts, you must do your best to analyze, summarise, and diagnose based on the log information available. You must return the summary as markdown in human-readable form.Your response MUST start with the heading # Deployment Failure Summary
                                        """;

    public RecoveryAgent(Func<IAIPlugin[], Kernel> kernelFactory,
        ServerTaskAIPlugin serverTaskAiPlugin, VariableNameAIPlugin variableNameAiPlugin,
        ILogger logger)
    {
        this.logger = logger;
        // The kernel is built once per agent from exactly these two plugins; the module registers
        // everything per dependency, so each RecoveryAgent gets its own kernel.
        kernel = kernelFactory(new List<IAIPlugin>()
        {
            serverTaskAiPlugin, variableNameAiPlugin
        }.ToArray());
    }

    public IAsyncEnumerable<string> DiagnoseDeploymentFailure(SpaceId spaceId, ServerTaskId serverTaskId, CancellationToken cancellationToken)
    {
        using var activity = ActivitySource.StartActivity($"{nameof(RecoveryAgent)}.DiagnoseDeploymentFailure");
        // Passing Empty makes the metadata line read "The current Octopus context is unset."
        return Chat($"Can you please analyse the the deployment logs for server task {serverTaskId} and help me resolve the failure?", AIChatContext.Empty, cancellationToken);
    }

    private IAsyncEnumerable<string> Chat(string prompt, AIChatContext context, CancellationToken cancellationToken)
    {
        var agent = new ChatCompletionAgent()
        {
            Kernel = kernel,
            LoggerFactory = new SerilogLoggerFactory(logger),
            Instructions = SystemPrompt + Environment.NewLine + context.GetMetadata()
        };

        // A new thread per call means each diagnosis starts with no earlier chat history.
        var agentThread = new ChatHistoryAgentThread();

        return InvokeAgent(agent, agentThread, prompt, cancellationToken);
    }

    /// <summary>
    /// EnumeratorCancellation lets a token supplied through WithCancellation be combined with the
    /// argument token.
    /// </summary>
    private async IAsyncEnumerable<string> InvokeAgent(
        ChatCompletionAgent agent,
        ChatHistoryAgentThread agentThread,
        string input,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var message = new ChatMessageContent(AuthorRole.User, input);
        bool firstItem = false;

        // FunctionChoiceBehavior.Auto lets the model decide whether to call the kernel's plugin
        // functions. Semantic Kernel runs those calls and keeps streaming the model's reply.
        await foreach (var responseItem in agent.InvokeStreamingAsync(message, agentThread, new AgentInvokeOptions()
                       {
                           KernelArguments = new KernelArguments(new OpenAIPromptExecutionSettings()
                           {
                               FunctionChoiceBehavior = FunctionChoiceBehavior.Auto()
                           })
                       }, cancellationToken))
        {
            // Only updates from the OpenAI connector carry finish reason and usage; any other
            // inner content skips the logging.
            var nativeMessage = responseItem.Message.InnerContent as StreamingChatCompletionUpdate;
            if (nativeMessage != null)
            {
                if (nativeMessage.FinishReason != null)
                {
                    logger.Information("Finish reason {Reason}", nativeMessage.FinishReason);
                }

                if (nativeMessage.Usage != null)
                {
                    logger.Information("Usage input tokens {Input} output tokens {Output}", nativeMessage.Usage.InputTokenCount, nativeMessage.Usage.OutputTokenCount);
                }
            }


            var m = responseItem.Message;
            if (firstItem)
            {
                yield return $"# {m.AuthorName ?? m.Role.ToString()}> ";
                firstItem = false;
            }

            // Fragments are yielded as they arrive, so the caller must concatenate them to get the
            // full markdown.
            yield return m.Content;
        }
    }
}
