/*
 * Streams an AI diagnosis of a failed server task as a sequence of events and saves the finished
 * conversation. The public entry replays any saved conversation for the task unless a retry is
 * asked for. It then builds an agent whose plugins depend on whether the task belongs to a runbook
 * or a deployment, and passes it to a shared invocation routine. That routine runs the model
 * stream on a background task, which pushes text chunks, tool calls, tool results and errors into
 * a channel. Meanwhile the caller's enumeration drains the channel and keeps a copy of every
 * event. Once both finish, the final assistant text is read from the agent thread's history and
 * the conversation is stored, unless streaming failed.
 */
#nullable enable
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Agents;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.AzureOpenAI;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenAI.Chat;
using Octopus.AI.Configuration;
using Octopus.AI.Plugins;
using Octopus.Server.Extensibility.HostServices.AI;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;
using Serilog;
using Serilog.Context;
using Serilog.Extensions.Logging;
using ChatMessageContent = Microsoft.SemanticKernel.ChatMessageContent;

namespace Octopus.AI.Features.RecoveryAgent;

public class RecoveryAgent
{
    /// <summary>
    /// Called once for each agent with a name and the plugin set for that run: the server task
    /// plugin plus either the runbook or the deployment process plugin.
    /// </summary>
    private readonly Func<string, IAIPlugin[], Kernel> kernelFactory;
    private readonly ILogger logger;
    private readonly IAIChatContextFactory contextFactory;
    private readonly ServerTaskAIPlugin serverTaskAiPlugin;
    private readonly DeploymentProcessAIPlugin deploymentProcessAiPlugin;
    private readonly RunbookProcessAIPlugin runbookProcessAiPlugin;
    private readonly IRecoveryAgentAnalyticsObserver observer;
    private readonly IRecoveryAgentConversationRepository conversationRepository;
    /// <summary>
    /// Resolved once in the constructor and used only in error log messages.
    /// </summary>
    private readonly string aiProxyUrl;

    public RecoveryAgent(
        Func<string, IAIPlugin[], Kernel> kernelFactory,
        ServerTaskAIPlugin serverTaskAiPlugin,
        DeploymentProcessAIPlugin deploymentProcessAiPlugin,
        RunbookProcessAIPlugin runbookProcessAiPlugin,
        IAIChatContextFactory contextFactory,
        IRecoveryAgentAnalyticsObserver observer,
        IRecoveryAgentConversationRepository conversationRepository,
        IAIProxyConfiguration aiProxyConfiguration,
        ILogger logger)
    {
        this.kernelFactory = kernelFactory;
        this.serverTaskAiPlugin = serverTaskAiPlugin;
        this.deploymentProcessAiPlugin = deploymentProcessAiPlugin;
        this.runbookProcessAiPlugin = runbookProcessAiPlugin;
        this.contextFactory = contextFactory;
        this.observer = observer;
        this.conversationRepository = conversationRepository;
        this.aiProxyUrl = aiProxyConfiguration.GetProxyUrl();
        this.logger = logger;
    }

    /// <summary>
    /// With retry set, the saved conversation is not read and only a fresh run is streamed.
    /// Otherwise any saved events are yielded first, then the fresh run's events, so a fresh
    /// diagnosis always runs.
    /// </summary>
    public async IAsyncEnumerable<RecoveryAgentStreamEvent> DiagnoseDeploymentFailure(SpaceId spaceId, ServerTaskId serverTaskId, UserId userId, bool retry, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        AIChatProjectContext context;
        IReadOnlyList<RecoveryAgentStreamEvent> cachedEvents = [];

        if (retry)
        {
            logger.Debug("Retrying Recovery Agent for ServerTask {ServerTaskId}", serverTaskId);
            context = await contextFactory.GetProjectContextForServerTask(spaceId, serverTaskId, cancellationToken);
        }
        else
        {
            logger.Debug("Looking for cached Recovery Agent conversation for ServerTask {ServerTaskId}", serverTaskId);
            var prevConversation = await conversationRepository.GetConversationEvents(spaceId, serverTaskId, cancellationToken);
            if (prevConversation.Count > 0)
            {
                logger.Debug("Found cached Recovery Agent conversation for ServerTask {ServerTaskId}", serverTaskId);
                // A cached conversation is replayed, and a fresh run still follows it below, so
                // the replayed events are then followed by a new diagnosis.
                cachedEvents = prevConversation;
            }
            else
            {
                logger.Debug("Assembling context for Recovery Agent for ServerTask {ServerTaskId}", serverTaskId);
            }
            // The context is needed in both branches, because a fresh agent run follows even when
            // cached events were found.
            context = await contextFactory.GetProjectContextForServerTask(spaceId, serverTaskId, cancellationToken);
        }

        foreach (var cachedEvent in cachedEvents)
        {
            yield return cachedEvent;
        }

        #pragma warning disable SKEXP0001
        // Instructions are the recovery system prompt followed by the context metadata on a new
        // line; the plugin set follows the same runbook-or-deployment rule as in Chat.
        var agent = new ChatCompletionAgent
        {
            Kernel = kernelFactory("recovery-agent", context.IsRunbookContext ? [serverTaskAiPlugin, runbookProcessAiPlugin] : [serverTaskAiPlugin, deploymentProcessAiPlugin]),
            LoggerFactory = new SerilogLoggerFactory(logger),
            Instructions = string.Join(Environment.NewLine, AIChatPrompts.RecoveryAgentSystemPrompt, context.GetMetadata())
        };
    #pragma warning restore SKEXP0001
        var agentThread = new ChatHistoryAgentThread();

        // No trace or span identifiers are supplied from this entry point, and the user prompt is
        // the default one built from the server task id.
        await foreach (var chatEvent in InvokeAgent(agent, agentThread, AIChatPrompts.DefaultUserPrompt(serverTaskId), context, serverTaskId, userId, "", "", cancellationToken))
        {
            yield return chatEvent;
        }
    }

    /// <summary>
    /// Works like DiagnoseDeploymentFailure, but the caller supplies the system prompt, user
    /// prompt, context and trace identifiers, and no saved conversation is replayed.
    /// </summary>
    private async IAsyncEnumerable<RecoveryAgentStreamEvent> Chat(string systemPrompt, string prompt, AIChatProjectContext projectContext, ServerTaskId serverTaskId, UserId userId, string traceId, string spanId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        #pragma warning disable SKEXP0110, SKEXP0001
        var agent = new ChatCompletionAgent
        {
            Kernel = kernelFactory("recovery-agent", projectContext.IsRunbookContext ? [serverTaskAiPlugin, runbookProcessAiPlugin] : [serverTaskAiPlugin, deploymentProcessAiPlugin]),
            LoggerFactory = new SerilogLoggerFactory(logger),
            Instructions = string.Join(Environment.NewLine, systemPrompt, projectContext.GetMetadata())
        };
        #pragma warning restore SKEXP0110, SKEXP0001
        var agentThread = new ChatHistoryAgentThread();

        await foreach (var chatEvent in InvokeAgent(agent, agentThread, prompt, projectContext, serverTaskId, userId, traceId, spanId, cancellationToken))
        {
            yield return chatEvent;
        }
    }

    /// <summary>
    /// Producer and consumer meet at a channel: a background task advances the agent's stream and
    /// writes events, while this iterator reads them, records them and yields them. Storage happens
    /// only after the background task has finished.
    /// </summary>
    private async IAsyncEnumerable<RecoveryAgentStreamEvent> InvokeAgent(ChatCompletionAgent agent, ChatHistoryAgentThread agentThread, string input, AIChatProjectContext projectContext, ServerTaskId? serverTaskId, UserId userId, string traceId, string spanId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // LogContext properties are async-local, so they also reach log lines from the background
        // task started below, and they are removed when the iterator is disposed.
        using var promptLengthProperty = LogContext.PushProperty("PromptLength", input.Length);
        using var promptProperty = LogContext.PushProperty("Prompt", input);

        logger.Debug("Starting Recovery Agent invocation");
        var message = new ChatMessageContent(AuthorRole.User, input);

        // Capture conversation events locally (not stored on service to support concurrent executions)
        var conversationEvents = new List<RecoveryAgentStreamEvent>();
        var stopwatch = Stopwatch.StartNew();

        // Written by the background task from usage updates and read only after awaiting it. The
        // stored values therefore come from the last update that carried usage, and they stay null
        // if no update did.
        int? inputTokenCount = null;
        int? outputTokenCount = null;
        int? totalTokenCount = null;

        // Three writers share the channel: the streaming loop, the intermediate-message callback
        // and the error handler. Only this method reads it. Because it is unbounded, writes never
        // wait for the reader, and TryWrite fails only after the writer is completed.
        var eventChannel = Channel.CreateUnbounded<RecoveryAgentStreamEvent>(new UnboundedChannelOptions
        {
            SingleWriter = false,
            SingleReader = true
        });

        // Read on every invocation, so a changed environment value applies to the next run.
        var maxCompletionTokens = GetMaxCompletionTokens();
        #pragma warning disable SKEXP0010
        var executionSettings = new AzureOpenAIPromptExecutionSettings
        {
            FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(),
            ReasoningEffort = "low",
            MaxTokens = maxCompletionTokens,
            SetNewMaxCompletionTokensEnabled = true,
            Store = true // so that previous assistant responses can be retrieved from service and stored in conversation history instance stored on the service
        };
        #pragma warning restore SKEXP0010
        // Only the background task advances this enumerator. OnIntermediateMessage receives the
        // function-call and function-result messages and turns them into tool events.
        var enumerator = agent.InvokeStreamingAsync(message, agentThread, new AgentInvokeOptions
        {
            KernelArguments = new KernelArguments(executionSettings),
            OnIntermediateMessage = HandleIntermediateMessage
        }, cancellationToken).GetAsyncEnumerator(cancellationToken);

        // Running the stream off the consumer's loop lets tool events and text chunks reach the
        // channel while earlier events are still being yielded.
        var streamTask = Task.Run(() => InvokeStreamingAsync(), cancellationToken);
        var channelEnumerator = eventChannel.Reader.ReadAllAsync(cancellationToken).GetAsyncEnumerator();

        try
        {
            // The loop ends only when the background task completes the writer. Every event
            // written before that point, including an ErrorEvent, is still read and yielded.
            while (await channelEnumerator.MoveNextAsync())
            {
                var chatEvent = channelEnumerator.Current;
                conversationEvents.Add(chatEvent);
                yield return chatEvent;
            }
        }
        finally
        {
            // Runs even when the consumer stops enumerating early, since disposing the iterator
            // executes this finally.
            await channelEnumerator.DisposeAsync();
        }

        // the consumer of this agent may not read until event sequence has completed, we need to store conversation before returning last event
        // that's why we need to wait for the background enumeration to complete before storing conversation
        StreamingTaskResult streamingResult = await streamTask;
        stopwatch.Stop();

        // The ErrorEvent has already been yielded at this point. Nothing is stored, so a later
        // non-retry call will not replay a failed run.
        if (streamingResult is StreamingError streamingError)
        {
            logger.Verbose("Skipping conversation storage for ServerTask {ServerTaskId}. Reason: {ErrorMessage}", serverTaskId, streamingError.ErrorMessage);
            yield break;
        }

        // need to fulfil contract that stored process events are received from agent
        // agent stores a ChatHistory not events so need to get the assistant response from chat history and transform to event

        string? assistantResponse = null;
        // The thread's history holds the assistant's reply as chat messages rather than stream
        // events, so the complete answer is rebuilt from here.
        var history = agentThread.GetMessagesAsync(cancellationToken);
        var chatHistoryEnumerator = history.GetAsyncEnumerator();
        Exception? historyEnumerationException = null;

        // A failure here is held until the enumerator is disposed, then rethrown below with its
        // original stack trace. Storage is skipped and the exception reaches the consumer.
        try
        {
            while (await chatHistoryEnumerator.MoveNextAsync())
            {
                var messageContent = chatHistoryEnumerator.Current;
                // The role is matched by label ignoring case, so "Assistant" and "assistant" both
                // count.
                if (messageContent.Role.Label.Equals("assistant", StringComparison.OrdinalIgnoreCase))
                {
                    // Get text content from assistant message
                    var content = messageContent.Content ?? string.Empty;
                    if (!string.IsNullOrEmpty(content))
                    {
                        // The last assistant message with text is the whole answer, which the
                        // agent adds after the messages of its tool calls; those with only tool
                        // calls have empty content and are skipped.
                        assistantResponse = content;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            historyEnumerationException = ex;
        }
        finally
        {
            await chatHistoryEnumerator.DisposeAsync();
        }

        if (historyEnumerationException != null)
        {
            ExceptionDispatchInfo.Capture(historyEnumerationException).Throw();
        }

        // Store conversation after consumer has received all events
        try
        {
            // conversationEvents holds every event the consumer received, in the order received,
            // including any ErrorEvent.
            await StoreConversation(
                serverTaskId,
                projectContext.SpaceId,
                userId,
                projectContext.ProjectId,
                input,
                conversationEvents,
                assistantResponse,
                inputTokenCount,
                outputTokenCount,
                totalTokenCount,
                stopwatch.ElapsedMilliseconds,
                traceId,
                spanId,
                cancellationToken);
        }
        catch (Exception ex)
        {
            logger.Warning(ex, "Failed to store Recovery Agent conversation for ServerTask {ServerTaskId}", serverTaskId);
            // Don't propagate the error - storage failure should not affect the user experience
        }

        // Called from the background task before it completes the writer, so the ErrorEvent
        // normally lands in the channel. A write against a closed channel or a cancelled token is
        // dropped, but the observer is still told of the error.
        async Task HandleException(Exception exception, bool isRateLimitError, int? statusCode)
        {
            try
            {
                await eventChannel.Writer.WriteAsync(new ErrorEvent
                {
                    Message = exception.Message,
                    StatusCode = statusCode,
                    IsRateLimitError = isRateLimitError
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (ChannelClosedException)
            {
                // Channel already closed; ignore
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Ignore cancellation-triggered channel close
            }

            await observer.OnError(exception, isRateLimitError, cancellationToken).ConfigureAwait(false);
        }

        // The awaited completed task does no work; the method is async for the observer call.
        async Task HandleIntermediateMessage(ChatMessageContent content)
        {
            await System.Threading.Tasks.Task.CompletedTask;
            // Only the first function call and the first function result of each message become
            // events; any others in the same message are not streamed.
            if (content.Items.OfType<FunctionCallContent>().FirstOrDefault() is { } toolCall)
            {
                // Null argument values are replaced by a plain object so the dictionary holds no
                // nulls; for example, {"id": null} becomes {"id": object}. Null arguments give an
                // empty dictionary.
                var arguments = toolCall.Arguments?.ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value ?? new object()) ?? new Dictionary<string, object>();

                // The TryWrite result is ignored. On this unbounded channel it fails only after
                // the writer is completed.
                eventChannel.Writer.TryWrite(new ToolCallEvent
                {
                    Id = toolCall.Id,
                    PluginName = toolCall.PluginName ?? string.Empty,
                    FunctionName = toolCall.FunctionName,
                    Arguments = arguments
                });
                await observer.OnToolCall(toolCall.PluginName ?? string.Empty, toolCall.FunctionName, arguments, cancellationToken);
            }

            if (content.Items.OfType<FunctionResultContent>().FirstOrDefault() is { } toolResult)
            {
                eventChannel.Writer.TryWrite(new ToolResponseEvent
                {
                    ToolCallId = toolResult.CallId,
                    Response = toolResult.Result?.ToString() ?? string.Empty
                });
            }
        }

        // Drains the agent stream, turning text into TextChunkEvents and recording finish reasons
        // and token usage. It returns success or an error record for the caller to inspect after
        // awaiting.
        async Task<StreamingTaskResult> InvokeStreamingAsync()
        {
            try
            {
                bool hasResult = true;
                while (hasResult)
                {
                    AgentResponseItem<StreamingChatMessageContent>? response;
                    try
                    {
                        hasResult = await enumerator.MoveNextAsync().ConfigureAwait(false);
                        response = hasResult ? enumerator.Current : null;
                    }
                    catch (ClientResultException abex)
                    {
                        // A status of 429 marks the failure as a rate-limit error. The status is
                        // also passed on in the ErrorEvent.
                        var isRateLimitError = abex.Status == (int)HttpStatusCode.TooManyRequests;
                        logger.Error(abex, "Azure OpenAI request to {AIProxyUrl} failed after retries. Status: {StatusCode}, RateLimitError: {IsRateLimitError}", aiProxyUrl, abex.Status, isRateLimitError);
                        await HandleException(abex, isRateLimitError, abex.Status).ConfigureAwait(false);
                        return new StreamingError($"Azure OpenAI request failed: {abex.Message}");
                    }

                    if (response != null)
                    {
                        // Finish reason and usage are read only when the inner content is an
                        // OpenAI streaming update; text is streamed whatever the inner content is.
                        if (response.Message.InnerContent is StreamingChatCompletionUpdate update)
                        {
                            if (update.FinishReason.HasValue)
                            {
                                logger.Verbose("Finish reason {Reason}", update.FinishReason);
                                await observer.OnFinishReason(update.FinishReason.ToString(), cancellationToken);
                            }

                            if (update.Usage != null)
                            {
                                logger.Verbose("Usage input tokens {Input} output tokens {Output}", update.Usage.InputTokenCount, update.Usage.OutputTokenCount);
                                inputTokenCount = update.Usage.InputTokenCount;
                                outputTokenCount = update.Usage.OutputTokenCount;
                                totalTokenCount = update.Usage.TotalTokenCount;

                                await observer.OnTokenUsage(inputTokenCount, outputTokenCount, totalTokenCount, cancellationToken);
                            }
                        }

                        var content = response.Message;
                        if (!string.IsNullOrEmpty(content.Content))
                        {
                            await eventChannel.Writer.WriteAsync(new TextChunkEvent() { Content = content.Content }, cancellationToken);
                        }
                    }
                }

                return new StreamingSuccess();
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // A cancellation from the caller's token counts as success, so no ErrorEvent is
                // written and the observer is not told of an error.
                return new StreamingSuccess();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unexpected error while streaming Recovery Agent response from {AIProxyUrl}.", aiProxyUrl);
                await HandleException(ex, false, null).ConfigureAwait(false);
                return new StreamingError($"Unexpected error while streaming Recovery Agent response: {ex.Message}");
            }
            finally
            {
                // Completing the writer on every path is what lets the consumer's read loop end;
                // without it that loop would wait forever.
                eventChannel.Writer.Complete();
            }
        }
    }

    /// <summary>
    /// Skips storage when the prompt is null or empty or when no events remain to store. Otherwise
    /// it saves the events as one compact JSON array together with the token counts, duration and
    /// trace identifiers.
    /// </summary>
    private async Task StoreConversation(ServerTaskId? serverTaskId, SpaceId spaceId, UserId userId, ProjectId projectId, string? userPrompt, List<RecoveryAgentStreamEvent> streamEvents, string? assistantResponse, int? inputTokenCount, int? outputTokenCount, int? totalTokenCount, long durationMilliseconds, string traceId, string spanId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(userPrompt))
        {
            logger.Verbose("Cannot store conversation: user prompt not set.");
            return;
        }

        var events = BuildConversationEventsList(streamEvents, assistantResponse, serverTaskId);

        if (events.Count == 0)
        {
            logger.Verbose("Refusing to store conversation for ServerTask {ServerTaskId} because it has no events", serverTaskId);
            return;
        }

        var conversationJson = JArray.FromObject(events.ToArray()).ToString(Formatting.None);
        await conversationRepository.StoreConversation(serverTaskId, spaceId, userId, projectId, userPrompt, inputTokenCount, outputTokenCount, totalTokenCount, durationMilliseconds, traceId, spanId, conversationJson, cancellationToken);
    }

    /// <summary>
    /// Stored order is any metadata events first, then the answer, then the tool events. For
    /// example, a stream of ToolCall, ToolResponse, TextChunk "a" and TextChunk "b" with an answer
    /// of "ab" is stored as CompleteMessage "ab", ToolCall, ToolResponse.
    /// </summary>
    private List<RecoveryAgentStreamEvent> BuildConversationEventsList(List<RecoveryAgentStreamEvent> streamEvents, string? assistantResponse, ServerTaskId? serverTaskId)
    {
        var storedEvents = new List<RecoveryAgentStreamEvent>();

        // Metadata events must always be stored
        var metadataEvents = streamEvents.Where(e => e is MetadataEvent).ToList();
        storedEvents.AddRange(metadataEvents);

        // Storing both the streamed text chunks and the complete response would show duplicated
        // assistant responses when replaying the conversation.
        // Prefer the complete response; fall back to text chunks only if it is missing.
        if (!string.IsNullOrEmpty(assistantResponse))
        {
            storedEvents.Add(new CompleteMessageEvent { Role = "assistant", Content = assistantResponse });
        }
        else
        {
            logger.Verbose("Assistant response not set, falling back to storing text chunks for ServerTask {ServerTaskId}", serverTaskId);
            var textChunkEvents = streamEvents.Where(e => e is TextChunkEvent).ToList();
            storedEvents.AddRange(textChunkEvents);
        }

        // also store tool calls used
        var toolCalls = streamEvents.Where(e => e is ToolCallEvent or ToolResponseEvent).ToList();
        storedEvents.AddRange(toolCalls);

        return storedEvents;
    }

    /// <summary>
    /// A blank value gives 20000 silently. A positive integer such as "15000" is used as is. "0",
    /// "-5" or "abc" logs a warning and gives 20000.
    /// </summary>
    private int GetMaxCompletionTokens()
    {
        var envValue = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__RecoveryAgentMaxCompletionTokens");
        if (string.IsNullOrWhiteSpace(envValue))
        {
            return 20000;
        }

        if (int.TryParse(envValue, out var parsed) && parsed > 0)
        {
            return parsed;
        }

        logger.Warning("Environment variable {EnvironmentVariable} has invalid value \"{Value}\". Using default.", "OCTOPUS__AIClient__RecoveryAgentMaxCompletionTokens", envValue);
        return 20000;
    }

    /// <summary>
    /// The background streaming task returns these so the iterator can decide after awaiting it
    /// whether to store the conversation; StreamingError carries the message for the log.
    /// </summary>
    private abstract record StreamingTaskResult;
    private record StreamingSuccess : StreamingTaskResult;
    private record StreamingError(string ErrorMessage) : StreamingTaskResult;
}
