/*
 * Runs an AI agent to diagnose a failed server task and streams its text, tool calls, tool results
 * and errors to the caller as stream events. DiagnoseDeploymentFailure loads the project context,
 * opens a telemetry activity and builds a MetadataEvent. Chat chooses plugins by runbook or
 * deployment context, turns them into agent tools by reflection and builds the agent. InvokeAgent
 * runs the agent on a background task that writes events into a channel, while its own iterator
 * reads and yields them, then stores the conversation unless streaming failed. The one
 * MetadataEvent instance is shared: the background task sets its token usage, and the outer method
 * sends it last with Done set.
 */
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using Microsoft.Agents.AI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.AI.Configuration;
using Octopus.AI.Plugins;
using Octopus.Server.Extensibility.HostServices.AI;
using OpenAI.Responses;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;
using Serilog;
using Serilog.Context;
using Serilog.Events;

#pragma warning disable OPENAI001

namespace Octopus.AI.Features.RecoveryAgent;

/// <summary>
/// Recovery agent that streams an OpenAI Responses-API compatible endpoint
/// through Microsoft.Agents.AI and the Octopus plugin functions, emitting
/// <see cref="RecoveryAgentStreamEvent"/>s.
/// </summary>
public class RecoveryAgentAF
{
    private readonly ILogger logger;
    private readonly IAIChatContextFactory contextFactory;
    /// <summary>
    /// Called once per run with the agent name, and the ResponsesClient it returns backs the agent
    /// built in Chat.
    /// </summary>
    private readonly Func<string, ResponsesClient> responseClientFactory;
    private readonly ServerTaskAIPlugin serverTaskAiPlugin;
    private readonly DeploymentProcessAIPlugin deploymentProcessAiPlugin;
    private readonly RunbookProcessAIPlugin runbookProcessAiPlugin;
    private readonly IRecoveryAgentAnalyticsObserver observer;
    private readonly IRecoveryAgentConversationRepository conversationRepository;
    /// <summary>
    /// Only used in error log messages, so a failure log shows which proxy endpoint was called.
    /// </summary>
    private readonly string aiProxyUrl;
    /// <summary>
    /// When null or empty, Chat passes the agent name as the model instead.
    /// </summary>
    private readonly string? directDeploymentName;

    public RecoveryAgentAF(
        Func<string, ResponsesClient> responseClientFactory,
        ServerTaskAIPlugin serverTaskAiPlugin,
        DeploymentProcessAIPlugin deploymentProcessAiPlugin,
        RunbookProcessAIPlugin runbookProcessAiPlugin,
        IAIChatContextFactory contextFactory,
        IRecoveryAgentAnalyticsObserver observer,
        IRecoveryAgentConversationRepository conversationRepository,
        IAIProxyConfiguration aiProxyConfiguration,
        ILogger logger)
    {
        this.responseClientFactory = responseClientFactory;
        this.serverTaskAiPlugin = serverTaskAiPlugin;
        this.deploymentProcessAiPlugin = deploymentProcessAiPlugin;
        this.runbookProcessAiPlugin = runbookProcessAiPlugin;
        this.observer = observer;
        this.conversationRepository = conversationRepository;
        this.logger = logger;
        this.contextFactory = contextFactory;
        // Both proxy values are read once here and kept for the life of the instance.
        this.aiProxyUrl = aiProxyConfiguration.GetProxyUrl();
        this.directDeploymentName = aiProxyConfiguration.GetDirectDeploymentName();
    }

    /// <summary>
    /// Yields every event from the inner stream in order, then exactly one final MetadataEvent with
    /// Done set to true. The project context is fetched before the activity starts, so that lookup
    /// is not inside the span.
    /// </summary>
    public async IAsyncEnumerable<RecoveryAgentStreamEvent> DiagnoseDeploymentFailure(
        SpaceId spaceId,
        ServerTaskId serverTaskId,
        UserId userId,
        bool retry,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var projectContext = await contextFactory.GetProjectContextForServerTask(
            spaceId,
            serverTaskId,
            cancellationToken);

        // StartActivity returns null when nothing listens to the source, so every use below is
        // null-conditional and the trace and span ids can be null.
        using var activity = TelemetryConstants.RecoveryAgentTaskSource.StartActivity(
            "RecoveryAgentAF.StreamResponse", ActivityKind.Client);
        activity?.SetTag("octopus.recovery-agent.server-task-id", serverTaskId.ToString());
        activity?.SetTag("octopus.recovery-agent.space-id", projectContext.SpaceId.ToString());
        activity?.SetTag("octopus.recovery-agent.project-id", projectContext.ProjectId.ToString());
        activity?.SetTag("octopus.recovery-agent.user-id", userId.ToString());

        var traceId = activity?.TraceId.ToString();
        var spanId = activity?.SpanId.ToString();

        // Empty strings stand in for the trace and span ids when there is no activity, so the
        // event always has non-null values for them.
        var metadataEvent = new MetadataEvent
        {
            TraceId = traceId ?? string.Empty,
            SpanId = spanId ?? string.Empty,
            SpaceId = projectContext.SpaceId.ToString(),
            ProjectId = projectContext.ProjectId?.ToString(),
            ResourceId = serverTaskId.ToString(),
            ResourceName = projectContext.ProjectName,
            ToolName = nameof(RecoveryAgentAF)
        };

        // The null-forgiving operators only quiet the compiler: without an activity, null trace
        // and span ids are passed on to conversation storage.
        await foreach (var streamEvent in Chat(
            RecoveryAgentPromptBuilder.Build(projectContext.IsRunbookContext),
            AIChatPrompts.DefaultUserPrompt(serverTaskId),
            projectContext,
            serverTaskId,
            userId,
            traceId!,
            spanId!,
            metadataEvent,
            cancellationToken))
        {
            yield return streamEvent;
            // The inner stream sets the usage that the model reports on the metadata event. Only a
            // CompleteMessageEvent with non-null usage replaces it, so a later null never erases it.
            // The caller has already received the event before this runs.
            metadataEvent.TokenUsage = streamEvent switch
            {
                CompleteMessageEvent atsc when atsc.TokenUsage == null => metadataEvent.TokenUsage,
                CompleteMessageEvent atsc => atsc.TokenUsage,
                _ => metadataEvent.TokenUsage
            };
        }

        // Sent after the inner stream is drained, so it carries the last usage the background task
        // wrote onto this same instance.
        metadataEvent.Done = true;
        yield return metadataEvent;
    }

    /// <summary>
    /// Not itself an iterator: it builds the agent right away and returns InvokeAgent's lazy
    /// stream, which does nothing until enumerated.
    /// </summary>
    private IAsyncEnumerable<RecoveryAgentStreamEvent> Chat(string systemPrompt,
        string prompt,
        AIChatProjectContext projectContext,
        ServerTaskId serverTaskId,
        UserId userId,
        string traceId,
        string spanId,
        MetadataEvent metadataEvent,
        CancellationToken cancellationToken)
    {
        const string agentName = "recovery-agent";
        var responseClient = responseClientFactory(agentName);

        // The server task plugin is always included, with the runbook plugin for runbook contexts
        // and the deployment plugin otherwise. The cast gives both branches of the conditional the
        // common type IAIPlugin[].
        var plugins = projectContext.IsRunbookContext ? [serverTaskAiPlugin, runbookProcessAiPlugin] : (IAIPlugin[]) [serverTaskAiPlugin, deploymentProcessAiPlugin];
        // The map links each tool name to its plugin's type name so that tool call events and
        // observer calls can name the plugin.
        var (tools, functionToPluginMap) = ConvertPluginsToTools(plugins);

        // The served ResponsesClient carries no model, so the agent names the deployment that the
        // client factory chose: the direct one when configured, otherwise the agent's own name.
        var agent = responseClient.AsAIAgent(
            model: string.IsNullOrEmpty(directDeploymentName) ? agentName : directDeploymentName,
            instructions: systemPrompt + Environment.NewLine + projectContext.GetMetadata(),
            name: agentName,
            tools: tools);

        return InvokeAgent(agent, prompt, projectContext, serverTaskId, userId, traceId, spanId,
            functionToPluginMap, metadataEvent, cancellationToken);
    }

    /// <summary>
    /// Converts Octopus Kernel-function plugins into AF-compatible <see cref="AITool"/>s
    /// by reflecting each method's [KernelFunction] attribute, then building an
    /// AIFunction with the same name.
    /// </summary>
    internal static (IList<AITool> Tools, Dictionary<string, string> FunctionToPluginMap) ConvertPluginsToTools(IAIPlugin[] plugins)
    {
        // Only public instance methods carrying KernelFunctionAttribute become tools. A tool takes
        // the attribute's Name, or the method name when the attribute has none. If two plugins
        // share a function name, both tools are added but the map keeps the plugin that came last.
        var tools = new List<AITool>();
        var functionToPluginMap = new Dictionary<string, string>();
        foreach (var plugin in plugins)
        {
            var pluginType = plugin.GetType();
            var methods = pluginType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.GetCustomAttribute<Microsoft.SemanticKernel.KernelFunctionAttribute>() != null);
            foreach (var method in methods)
            {
                // Cannot be null, because the Where clause above kept only methods that have the
                // attribute.
                var kernelFn = method.GetCustomAttribute<Microsoft.SemanticKernel.KernelFunctionAttribute>()!;
                string functionName = kernelFn.Name ?? method.Name;
                // The plugin instance is passed as the target, so the agent invokes the method on
                // that object.
                tools.Add(AIFunctionFactory.Create(
                    method,
                    plugin,
                    new AIFunctionFactoryOptions
                    {
                        Name = functionName
                    }));
                // Uses the runtime type name, so a plugin subclass is recorded under the subclass
                // name.
                functionToPluginMap[functionName] = pluginType.Name;
            }
        }
        return (tools, functionToPluginMap);
    }

    /// <summary>
    /// Producer and consumer: a background task reads agent updates and writes events into the
    /// channel, and this iterator yields them as they arrive while keeping copies for storage. Once
    /// the channel completes, it awaits the task's result. An error result ends the stream without
    /// storing anything, and otherwise the conversation is stored and any storage failure is only
    /// logged.
    /// </summary>
    private async IAsyncEnumerable<RecoveryAgentStreamEvent> InvokeAgent(
        ChatClientAgent agent,
        string input,
        AIChatProjectContext projectContext,
        ServerTaskId serverTaskId,
        UserId userId,
        string traceId,
        string spanId,
        Dictionary<string, string> functionToPluginMap,
        MetadataEvent metadataEvent,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Both log context properties stay pushed for the whole enumeration and are disposed in
        // the outer finally, which also runs when a consumer stops enumerating early.
        var propertyDisposable = LogContext.PushProperty("PromptLength", input.Length);
        IDisposable? promptPropertyDisposable = null;
        if (logger.IsEnabled(LogEventLevel.Debug))
        {
            // The full prompt is attached only at Debug level, while its length is always
            // attached.
            promptPropertyDisposable = LogContext.PushProperty("Prompt", input);
        }

        try
        {
            logger.Debug("Starting Recovery Agent (AF) invocation");
            // Only the reading loop below adds to this list, so it holds events in the order they
            // were yielded.
            var streamEvents = new List<RecoveryAgentStreamEvent>();
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // These counts and the response builder below are written by the background task and
            // read only after awaiting it, and that await orders the writes before the reads.
            int? inputTokenCount = null;
            int? outputTokenCount = null;
            int? totalTokenCount = null;
            var assistantResponseBuilder = new StringBuilder();

            // Unbounded, so the writer never waits for a slow reader and TryWrite succeeds as long
            // as the channel is open. There is one reader, the loop below.
            var eventChannel = Channel.CreateUnbounded<RecoveryAgentStreamEvent>(new UnboundedChannelOptions
            {
                SingleWriter = false,
                SingleReader = true
            });

            // Read on each call, so a changed environment variable applies to the next run.
            var maxCompletionTokens = GetMaxCompletionTokens();
            var runOptions = new ChatClientAgentRunOptions(new ChatOptions
            {
                MaxOutputTokens = maxCompletionTokens,
                Reasoning = new ReasoningOptions { Effort = ReasoningEffort.Low }
            });

            // Receiving the stream on a separate task lets this iterator yield events while the
            // agent is still producing them.
            var streamingTask = Task.Run(async () =>
            {
                try
                {
                    // Besides text, the update stream carries function call contents, function
                    // result contents and usage contents, and each kind becomes a different event.
                    await foreach (var update in agent.RunStreamingAsync(input, null, runOptions, cancellationToken)
                                          .ConfigureAwait(false))
                    {
                        foreach (var content in update.Contents)
                        {
                            switch (content)
                            {
                                // Empty or null text is skipped, so no empty chunk events are sent
                                // and the builder gets only real text.
                                case TextContent textContent when !string.IsNullOrEmpty(textContent.Text):
                                    assistantResponseBuilder.Append(textContent.Text);
                                    await eventChannel.Writer.WriteAsync(new TextChunkEvent
                                    {
                                        Content = textContent.Text
                                    }, cancellationToken).ConfigureAwait(false);
                                    break;
                                case FunctionCallContent functionCallContent:
                                {
                                    // Keys keep the model's argument names. An argument that is
                                    // null or has no value gives an empty dictionary or a
                                    // placeholder object, and never a null entry.
                                    var arguments = new Dictionary<string, object>();
                                    if (functionCallContent.Arguments is not null)
                                    {
                                        foreach (var entry in functionCallContent.Arguments)
                                        {
                                            // Null argument values are replaced with a placeholder
                                            // object so the dictionary never holds null for the
                                            // event and observer. Values parsed from the model's
                                            // JSON are System.Text.Json elements, which the stored
                                            // conversation's Newtonsoft serializer cannot write, so
                                            // they are kept as JSON tokens.
                                            arguments[entry.Key] = entry.Value is System.Text.Json.JsonElement element ? JToken.Parse(element.GetRawText()) : entry.Value ?? new object();
                                        }
                                    }

                                    // A call with no name gets an empty function name, and the map
                                    // lookup then gives an empty plugin name.
                                    var functionName = functionCallContent.Name ?? string.Empty;
                                    var pluginName = functionToPluginMap.GetValueOrDefault(functionName, string.Empty);
                                    eventChannel.Writer.TryWrite(new ToolCallEvent
                                    {
                                        Id = functionCallContent.CallId ?? string.Empty,
                                        PluginName = pluginName,
                                        FunctionName = functionName,
                                        Arguments = arguments
                                    });
                                    // Awaited inline after the event is queued, so a slow observer
                                    // delays reading the next agent update but not delivery of
                                    // this event.
                                    await observer.OnToolCall(
                                        pluginName,
                                        functionName,
                                        arguments,
                                        cancellationToken);
                                    break;
                                }
                                // The result is sent as its ToString text, with an empty string
                                // when there is no result.
                                case FunctionResultContent functionResultContent:
                                    eventChannel.Writer.TryWrite(new ToolResponseEvent
                                    {
                                        ToolCallId = functionResultContent.CallId ?? string.Empty,
                                        Response = functionResultContent.Result?.ToString() ?? string.Empty
                                    });
                                    break;
                                // Each usage content overwrites the previous counts, so storage
                                // and the observer see the last values reported.
                                case UsageContent usageContent:
                                    inputTokenCount = (int?)usageContent.Details.InputTokenCount;
                                    outputTokenCount = (int?)usageContent.Details.OutputTokenCount;
                                    totalTokenCount = (int?)usageContent.Details.TotalTokenCount;
                                    // Writes the shared metadata event directly, which is how the
                                    // final MetadataEvent from DiagnoseDeploymentFailure gets its
                                    // usage.
                                    metadataEvent.TokenUsage = usageContent.Details;
                                    logger.Verbose("Usage input tokens {Input} output tokens {Output}", inputTokenCount, outputTokenCount);
                                    await observer.OnTokenUsage(inputTokenCount, outputTokenCount, totalTokenCount, cancellationToken);
                                    break;
                            }
                        }
                    }
                    // The cast makes the lambda's return type StreamingTaskResult, so the catch
                    // blocks can return StreamingError.
                    return (StreamingTaskResult)new StreamingSuccess();
                }
                catch (ClientResultException clientResultException)
                {
                    // HTTP 429 is flagged as a rate limit error both in the ErrorEvent and in the
                    // observer call.
                    var isRateLimitStatus = clientResultException.Status == 429;
                    logger.Error(clientResultException,
                        "Azure OpenAI request to {AIProxyUrl} failed after retries. Status: {StatusCode}, RateLimitError: {IsRateLimitError}",
                        aiProxyUrl,
                        clientResultException.Status,
                        isRateLimitStatus);
                    await WriteErrorAndNotifyObserver(
                        clientResultException,
                        isRateLimitStatus,
                        clientResultException.Status)
                        .ConfigureAwait(false);
                    // Returning an error result tells the reader to skip conversation storage.
                    return new StreamingError($"Azure OpenAI request failed: {clientResultException.Message}");
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation is a normal termination path for the enumerate-all-events loop; swallow
                    // it here so we can still fall through with whatever the agent has produced so far.
                    return new StreamingSuccess();
                }
                catch (Exception streamingException)
                {
                    logger.Error(streamingException,
                        "Unexpected error while streaming Recovery Agent (AF) response from {AIProxyUrl}.",
                        aiProxyUrl);
                    await WriteErrorAndNotifyObserver(
                        streamingException,
                        isRateLimitError: false,
                        statusCode: null)
                        .ConfigureAwait(false);
                    return new StreamingError($"Unexpected error while streaming Recovery Agent (AF) response: {streamingException.Message}");
                }
                finally
                {
                    // Completing in finally ends the reader's ReadAllAsync loop on every path.
                    // Without it the reader would wait forever. Any ErrorEvent is written inside
                    // the catch blocks, before this runs.
                    eventChannel.Writer.Complete();
                }

                // Sends the ErrorEvent to the reader and then notifies the observer. The observer
                // is notified even when the write could not be made.
                async Task WriteErrorAndNotifyObserver(Exception exception, bool isRateLimitError, int? statusCode)
                {
                    // The consumer may have already dropped their end of the enumerator
                    // (disconnected client, server shutdown, Complete called by the
                    // awaiting loop). Swallow these so the original exception still
                    // propagates cleanly rather than being replaced by a channel error.
                    try
                    {
                        await eventChannel.Writer.WriteAsync(new ErrorEvent
                        {
                            Message = exception.Message,
                            StatusCode = statusCode,
                            IsRateLimitError = isRateLimitError
                        }, cancellationToken).ConfigureAwait(false);
                    }
                    catch (ChannelClosedException) { /* Consumer already completed the channel. */ }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { /* Cancellation already signalled; nothing to surface. */ }

                    await observer.OnError(exception, isRateLimitError, cancellationToken)
                        .ConfigureAwait(false);
                }
            }, cancellationToken);

            // The loop ends once the writer completes and every queued event has been read. A
            // cancelled token ends it with an OperationCanceledException instead.
            await foreach (var evt in eventChannel.Reader.ReadAllAsync(cancellationToken))
            {
                streamEvents.Add(evt);
                yield return evt;
            }

            // The channel is already completed by now, so this await only collects the result the
            // task returned.
            var streamingResult = await streamingTask;
            stopwatch.Stop();

            // Errors are surfaced to the user via ErrorEvent stream events, so don't persist
            // a conversation record — it wouldn't contain any useful assistant response and
            // would show up like an empty conversation in the UI's Conversations dropdown.
            if (streamingResult is StreamingError streamingError)
            {
                logger.Verbose("Skipping conversation storage for ServerTask {ServerTaskId}. Reason: {ErrorMessage}", serverTaskId, streamingError.ErrorMessage);
                yield break;
            }

            // Null when the agent sent no text, which makes BuildConversationEventsList use its
            // fallback.
            var assistantResponse = assistantResponseBuilder.Length > 0 ? assistantResponseBuilder.ToString() : null;

            // Best-effort persistence — a storage failure must not prevent the caller from receiving the full
            // stream of events.
            try
            {
                await StoreConversation(
                    serverTaskId,
                    projectContext.SpaceId,
                    userId,
                    projectContext.ProjectId,
                    input,
                    streamEvents,
                    assistantResponse,
                    inputTokenCount,
                    outputTokenCount,
                    totalTokenCount,
                    stopwatch.ElapsedMilliseconds,
                    traceId,
                    spanId,
                    cancellationToken);
            }
            catch (Exception saveException)
            {
                logger.Warning(saveException, "Failed to store Recovery Agent (AF) conversation for ServerTask {ServerTaskId}", serverTaskId);
            }
        }
        finally
        {
            propertyDisposable.Dispose();
            promptPropertyDisposable?.Dispose();
        }
    }

    /// <summary>
    /// Builds the stored event list, serializes it, and passes it to the repository together with
    /// the prompt, token counts, duration and trace ids. It stores nothing when the prompt is empty
    /// or no events are left.
    /// </summary>
    private async Task StoreConversation(
        ServerTaskId serverTaskId,
        SpaceId spaceId,
        UserId userId,
        ProjectId projectId,
        string userPrompt,
        List<RecoveryAgentStreamEvent> streamEvents,
        string? assistantResponse,
        int? inputTokenCount,
        int? outputTokenCount,
        int? totalTokenCount,
        long durationMilliseconds,
        string traceId,
        string spanId,
        CancellationToken cancellationToken)
    {
        // An empty prompt means nothing is stored, and no repository call is made.
        if (string.IsNullOrEmpty(userPrompt))
        {
            logger.Verbose("Cannot store conversation: user prompt not set.");
            return;
        }

        var eventsList = BuildConversationEventsList(streamEvents, assistantResponse, serverTaskId);

        // If we have no events to store, skip saving the conversation, which should never really happen
        // considering the tracked prompt should always be stored as an event.
        if (eventsList.Count == 0)
        {
            logger.Verbose("Refusing to store conversation for ServerTask {ServerTaskId} because it has no events", serverTaskId);
            return;
        }

        // Serialized with Newtonsoft as one compact JSON array. This is why tool arguments were
        // turned into JSON tokens earlier.
        var conversation = JArray.FromObject(eventsList.ToArray()).ToString(Formatting.None);

        await conversationRepository.StoreConversation(
            serverTaskId: serverTaskId,
            spaceId: spaceId,
            userId: userId,
            projectId: projectId,
            userPrompt: userPrompt,
            inputTokenCount: inputTokenCount,
            outputTokenCount: outputTokenCount,
            totalTokenCount: totalTokenCount,
            durationMilliseconds: durationMilliseconds,
            traceId: traceId,
            spanId: spanId,
            conversationEventsJson: conversation,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Order is metadata events, then either one CompleteMessageEvent or the raw text chunks, then
    /// tool calls and tool responses in their original order. For example, chunks "A" and "B", a
    /// tool call, its response and then chunk "C" are stored as one assistant message "ABC"
    /// followed by the tool call and the response.
    /// </summary>
    private List<RecoveryAgentStreamEvent> BuildConversationEventsList(
        List<RecoveryAgentStreamEvent> streamEvents,
        string? assistantResponse,
        ServerTaskId serverTaskId)
    {
        var eventsList = new List<RecoveryAgentStreamEvent>();

        // Add metadata first (if exists)
        var metadataEvents = streamEvents.Where(e => e is MetadataEvent).ToList();
        eventsList.AddRange(metadataEvents);

        // Add final assistant response or fall back to text chunks
        if (!string.IsNullOrEmpty(assistantResponse))
        {
            eventsList.Add(new CompleteMessageEvent
            {
                Role = "assistant",
                Content = assistantResponse
            });
        }
        else
        {
            logger.Verbose("Assistant response not set, falling back to storing text chunks for ServerTask {ServerTaskId}",
                serverTaskId);
            // Keeps the chunks in the order they were streamed.
            var textChunks = streamEvents.Where(e => e is TextChunkEvent).ToList();
            eventsList.AddRange(textChunks);
        }

        // Add tool calls and responses
        var toolEvents = streamEvents.Where(e => e is ToolCallEvent or ToolResponseEvent).ToList();
        eventsList.AddRange(toolEvents);

        return eventsList;
    }

    /// <summary>
    /// Reads the maximum number of completion tokens for the Recovery Agent from the
    /// <c>OCTOPUS__AIClient__RecoveryAgentMaxCompletionTokens</c> environment variable.
    /// Falls back to a default value of 20000 if the variable is not set or contains an invalid value.
    /// No maximum is enforced.
    /// </summary>
    private int GetMaxCompletionTokens()
    {
        // Read on every call rather than cached.
        const string envVariableName = "OCTOPUS__AIClient__RecoveryAgentMaxCompletionTokens";
        const int defaultMaxCompletionTokens = 20000;

        var envValue = Environment.GetEnvironmentVariable(envVariableName);

        // Unset, empty or whitespace-only values return the default without any warning.
        if (string.IsNullOrWhiteSpace(envValue))
        {
            return defaultMaxCompletionTokens;
        }

        // int.TryParse allows surrounding whitespace, so " 500 " gives 500. Values of "0", "-5" or
        // "abc" fail this check, log a warning and return 20000.
        if (int.TryParse(envValue, out var parsedValue) && parsedValue > 0)
        {
            return parsedValue;
        }

        logger.Warning("Environment variable {EnvironmentVariable} has invalid value \"{Value}\". Using default.",
            envVariableName, envValue);
        return defaultMaxCompletionTokens;
    }

    /// <summary>
    /// Tells the reading loop whether streaming failed and, if so, gives the message logged when
    /// storage is skipped.
    /// </summary>
    private abstract record StreamingTaskResult;
    private record StreamingSuccess : StreamingTaskResult;
    private record StreamingError(string ErrorMessage) : StreamingTaskResult;
}
