/*
 * Seeds one project with a failed deployment task and a failed runbook task, their processes,
 * three-line logs and a failed child task. The seeding happens once for the shared server
 * collection. The tests then check the AI plugins and both recovery agents against that data.
 * InitializeAsync runs before every test, but only the first instance seeds, because the static
 * flag outlives each per-test instance and the stores keep the documents. The agent tests point
 * the AI client at a local model endpoint through process environment variables that Settings sets
 * and restores, or put a scripted chat service into the kernel factory, and then read back the
 * stored conversation.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Newtonsoft.Json.Linq;
using Octopus.AI.Features.RecoveryAgent;
using Octopus.AI.Plugins;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;
using Endpoint = LanguageModelEndpoint.LanguageModelEndpoint;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part004AITests(ServerFactory server) : IAsyncLifetime
{
    /// <summary>
    /// Ids of the two seeded failed tasks. The deployment and the runbook run below name these as
    /// their tasks, and each one gets its own three-line log.
    /// </summary>
    const string DeployTask = "ServerTasks-4001";
    const string RunbookTask = "ServerTasks-4002";
    /// <summary>
    /// Written as the second line of each seeded log. The plugin and agent assertions look for it
    /// in log summaries, tool responses, streamed answers and stored conversations.
    /// </summary>
    const string ErrorLine = "The term 'Write-Line' is not recognized as the name of a cmdlet";
    static readonly SpaceId Space = "Spaces-4001".ToSpaceId();
    static readonly UserId User = new("Users-4001");
    /// <summary>
    /// Static, so it survives the new class instance that xUnit creates for each test; it is read
    /// and set only under the lock in InitializeAsync.
    /// </summary>
    static bool seeded;

    ILifetimeScope Container => server.Services.GetRequiredService<ILifetimeScope>();

    public async Task InitializeAsync()
    {
        server.CreateClient();
        // Only the first instance to take the lock goes on to seed. The flag is set before any
        // writes, so every later instance returns at once.
        lock (typeof(Part004AITests))
        {
            if (seeded) return;
            seeded = true;
        }

        var ct = CancellationToken.None;
        var project = new ProjectId("Projects-4001");
        await Container.Resolve<IDocumentStore<Space, string>>().Add(new Space(Space.Value, "Default"), ct);
        // The project's VariableSetId must equal the id of the VariableSet stored next, since the
        // variable-name plugin is asked for this project's variables.
        await Container.Resolve<IDocumentStore<Project, string>>().Add(new Project(project.Value, "Hello World", Space) { VariableSetId = "variableset-Projects-4001" }, ct);
        var variables = new VariableSet(new VariableSetDatabaseId("variableset-Projects-4001"));
        // Greeting is added before Audience, while the plugin test expects the names back as
        // Audience, Greeting.
        variables.AddOrReplaceVariable("Greeting", "Hello");
        variables.AddOrReplaceVariable("Audience", "World");
        await Container.Resolve<IDocumentStore<VariableSet, VariableSetIdentifier>>().Add(variables, ct);
        // The deployment below names this process id, which is how a deployment task leads to the
        // 'Run a Script' step.
        await Container.Resolve<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>().Add(new DeploymentProcess("DeploymentProcess-4001-s1", Space, project)
        {
            Steps = [new DeploymentStep { Name = "Run a Script", Actions = [new DeploymentAction { Name = "Run a Script", ActionType = "Octopus.Script" }] }]
        }, ct);
        // Ties Deployments-4001 to DeployTask, and the deploy task's arguments name this
        // deployment in return.
        await Container.Resolve<IDocumentStore<Deployment, DeploymentId>>().Add(new Deployment(new DeploymentId("Deployments-4001"), "Deploy to Development", project, new ReleaseId("Releases-4001"), new DeploymentEnvironmentId("Environments-4001"), DeployTask)
        {
            DeploymentProcessId = "DeploymentProcess-4001-s1"
        }, ct);
        await Container.Resolve<IDocumentStore<RunbookProcess, RunbookProcessIdentifier>>().Add(new RunbookProcess("RunbookProcess-4001", Space, project)
        {
            Steps = [new DeploymentStep { Name = "Restart the service", Actions = [new DeploymentAction { Name = "Restart", ActionType = "Octopus.Script" }] }]
        }, ct);
        await Container.Resolve<IDocumentStore<RunbookSnapshot, string>>().Add(new RunbookSnapshot("RunbookSnapshots-4001", Space, project, "Restart") { GitRef = "refs/heads/main", GitCommit = "0a1b2c" }, ct);
        // The run points at the snapshot and freezes RunbookProcess-4001, whose step the runbook
        // plugin returns for RunbookTask.
        await Container.Resolve<IDocumentStore<RunbookRun, string>>().Add(new RunbookRun("RunbookRuns-4001", "Run Restart", "Restart", "RunbookSnapshots-4001", project, new DeploymentEnvironmentId("Environments-4001"), RunbookTask)
        {
            FrozenRunbookProcessId = "RunbookProcess-4001"
        }, ct);

        var tasks = Container.Resolve<IDocumentStore<ServerTask, string>>();
        // Both tasks are stored as Failed, with arguments that name their deployment or runbook
        // run, so a task id can be followed to its process.
        await tasks.Add(new ServerTask(DeployTask, "Deploy", new JObject { ["DeploymentId"] = "Deployments-4001" }, DateTimeOffset.UtcNow) { SpaceId = Space, State = ServerTaskState.Failed }, ct);
        await tasks.Add(new ServerTask(RunbookTask, "RunbookRun", new JObject { ["RunbookRunId"] = "RunbookRuns-4001" }, DateTimeOffset.UtcNow) { SpaceId = Space, State = ServerTaskState.Failed }, ct);
        // A child of DeployTask with its own error message; GetChildServerTasks must return
        // exactly this one.
        await tasks.Add(new ServerTask("ServerTasks-4003", "Deploy", new JObject(), DateTimeOffset.UtcNow) { SpaceId = Space, ParentServerTaskId = DeployTask.ToServerTaskId(), ErrorMessage = "Child failed" }, ct);

        foreach (var task in new[] { DeployTask, RunbookTask })
        {
            var log = Container.Resolve<ITaskLogFactory>().Create(new CorrelationId(task));
            log.Write(LogCategory.Info, null, "Deploying Hello World to Development");
            log.Write(LogCategory.Error, null, ErrorLine);
            log.Write(LogCategory.Fatal, null, "The remote script failed with exit code 1");
        }
    }

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task PluginsAnswerFromTheTaskItsLogAndItsFrozenProcess()
    {
        var ct = CancellationToken.None;
        var serverTasks = Container.Resolve<ServerTaskAIPlugin>();

        var summary = (await serverTasks.Invoke(DeployTask, ct)).Contents;
        Assert.Contains("Line 2: Error    | The term 'Write-Line'", summary);
        var search = (await serverTasks.Invoke(DeployTask, ct, LogRetrievalMode.Search, "write-line", contextLines: 0)).Contents;
        Assert.Contains(">>> Line 2:", search);
        Assert.DoesNotContain("Line 3:", search);
        // Tail with a count of one reports the three-line log as 'Last 1 lines of 3'.
        Assert.StartsWith("Last 1 lines of 3", (await serverTasks.Invoke(DeployTask, ct, LogRetrievalMode.Tail, lineCount: 1)).Contents);
        // LineRange without a lineCount returns an error text in Contents instead of throwing.
        Assert.StartsWith("Error: lineCount must be greater than 0", (await serverTasks.Invoke(DeployTask, ct, LogRetrievalMode.LineRange)).Contents);
        Assert.Equal("Child failed", Assert.Single((await serverTasks.GetChildServerTasks(DeployTask, ct)).ChildServerTasks).ErrorMessage);

        // 'script' finds the step named 'Run a Script', so the lookup matches part of a name
        // regardless of case.
        var step = await Container.Resolve<DeploymentProcessAIPlugin>().GetDeploymentStep(DeployTask, "script", ct);
        Assert.Equal("Run a Script", step.Name);
        // 'RESTART' is looked up in the frozen process of the run that RunbookTask belongs to.
        var runbookStep = await Container.Resolve<RunbookProcessAIPlugin>().GetRunbookStep(RunbookTask, "RESTART", ct);
        Assert.Equal("Restart the service", runbookStep!.Name);

        Assert.Equal(["Audience", "Greeting"], (await Container.Resolve<VariableNameAIPlugin>().Invoke(Space.Value, "Projects-4001", "", ct))!.VariableNames);

        // A runbook task passed to the deployment-process plugin throws instead of returning a
        // snapshot.
        var wrongKind = await Assert.ThrowsAsync<InvalidOperationException>(() => Container.Resolve<DeploymentProcessAIPlugin>().GetDeploymentProcessSnapshot(RunbookTask, ct));
        Assert.Contains("is not a deployment task", wrongKind.Message);
    }

    [Fact]
    public async Task BothRecoveryAgentsStreamADiagnosisFromTheModelAndStoreTheConversation()
    {
        // Starts a local chat endpoint; its Requests record each request body that the agents
        // send.
        await using var model = await Endpoint.Start();
        // Points the AI client at that endpoint only until the end of this test, when Settings
        // writes the earlier values back.
        using var settings = new Settings(("OCTOPUS__AIClient__DeploymentName", "recovery-model"), ("OCTOPUS__AIClient__OpenApiUri", model.Url), ("OCTOPUS__AIClient__OpenApiKey", "key"));

        // ToListAsync drains the whole stream, so every event has been produced before the
        // assertions read them.
        var events = await Container.Resolve<RecoveryAgent>().DiagnoseDeploymentFailure(Space, DeployTask.ToServerTaskId(), User, false, CancellationToken.None).ToListAsync();
        // Exactly one tool call, to the server-task plugin, and its response carries the seeded
        // error line from the task log.
        Assert.Equal("ServerTaskAIPlugin", Assert.Single(events.OfType<ToolCallEvent>()).PluginName);
        Assert.Contains(ErrorLine, Assert.Single(events.OfType<ToolResponseEvent>()).Response);
        Assert.Contains(ErrorLine, string.Concat(events.OfType<TextChunkEvent>().Select(e => e.Content)));
        // The first message of the first request includes the seeded project's name, so the prompt
        // carries project details.
        Assert.Contains("<Name>Hello World</Name>", (string)model.Requests[0]["messages"]![0]!["content"]!);

        // A second call with the same arguments begins with a complete message, not streamed
        // chunks, holding an answer that starts 'The task failed.'
        var replayed = await Container.Resolve<RecoveryAgent>().DiagnoseDeploymentFailure(Space, DeployTask.ToServerTaskId(), User, false, CancellationToken.None).ToListAsync();
        Assert.StartsWith("The task failed.", Assert.IsType<CompleteMessageEvent>(replayed[0]).Content);

        // The other agent, run on the runbook task, must produce the same single tool call,
        // response and answer text.
        var agentFramework = await Container.Resolve<RecoveryAgentAF>().DiagnoseDeploymentFailure(Space, RunbookTask.ToServerTaskId(), User, false, CancellationToken.None).ToListAsync();
        Assert.Equal("ServerTaskAIPlugin", Assert.Single(agentFramework.OfType<ToolCallEvent>()).PluginName);
        Assert.Contains(ErrorLine, Assert.Single(agentFramework.OfType<ToolResponseEvent>()).Response);
        Assert.Contains(ErrorLine, string.Concat(agentFramework.OfType<TextChunkEvent>().Select(e => e.Content)));
        // The stream ends with a metadata event marked done, carrying the 120 total tokens checked
        // here.
        var metadata = Assert.IsType<MetadataEvent>(agentFramework.Last());
        Assert.True(metadata.Done);
        Assert.Equal(120, metadata.TokenUsage?.TotalTokenCount);
        // The model name sent to the endpoint comes from OCTOPUS__AIClient__DeploymentName.
        Assert.Equal("recovery-model", (string)model.Requests.Last()["model"]!);
        // The repository keeps the tool call, with RunbookTask as its serverTaskId argument, and
        // the tool's response.
        var stored = await Container.Resolve<IRecoveryAgentConversationRepository>().GetConversationEvents(Space, RunbookTask.ToServerTaskId(), CancellationToken.None);
        Assert.Equal(RunbookTask, Assert.Single(stored.OfType<ToolCallEvent>()).Arguments["serverTaskId"]);
        Assert.Contains(ErrorLine, Assert.Single(stored.OfType<ToolResponseEvent>()).Response);
    }

    [Fact]
    public async Task TheStoredAnswerOfARunWithToolCallsIsTheWholeStreamedAnswer()
    {
        // Replaces the kernel factory for this resolve only, so RecoveryAgent gets a kernel whose
        // chat service is the scripted one below; the name and plugins passed in are ignored.
        var kernelFactory = TypedParameter.From<Func<string, IAIPlugin[], Kernel>>((_, _) =>
        {
            var builder = Kernel.CreateBuilder();
            builder.Services.AddSingleton<IChatCompletionService>(new TextThenToolCallThenAnswer());
            return builder.Build();
        });
        // Streams the two text pieces that the scripted service writes around its tool call; the
        // fourth argument is true here, unlike in the other tests.
        var events = await Container.Resolve<RecoveryAgent>(kernelFactory).DiagnoseDeploymentFailure(Space, RunbookTask.ToServerTaskId(), User, true, CancellationToken.None).ToListAsync();
        Assert.Single(events.OfType<ToolCallEvent>());
        var stored = await Container.Resolve<IRecoveryAgentConversationRepository>().GetConversationEvents(Space, RunbookTask.ToServerTaskId(), CancellationToken.None);
        // The stored complete message must equal all streamed text joined, 'Reading the log. '
        // plus the answer, not only the text after the tool call.
        Assert.Equal(string.Concat(events.OfType<TextChunkEvent>().Select(e => e.Content)), Assert.Single(stored.OfType<CompleteMessageEvent>()).Content);
    }

    [Fact]
    public void ADirectDeploymentWithoutItsEndpointGivesTheModulesError()
    {
        // A null value removes the URI variable, leaving a deployment name with no endpoint.
        using var settings = new Settings(("OCTOPUS__AIClient__DeploymentName", "recovery-model"), ("OCTOPUS__AIClient__OpenApiUri", null));
        // Resolves the real kernel factory. The error comes when it is called, not when it is
        // resolved.
        var kernelFactory = Container.Resolve<Func<string, IAIPlugin[], Kernel>>();
        var error = Assert.Throws<InvalidOperationException>(() => kernelFactory("recovery-agent", []));
        Assert.Equal("OCTOPUS__AIClient__OpenApiUri environment variable is required for direct connection mode", error.Message);
    }

    // Streams as the chat-completion connector does with automatic function calling: text, then a
    // tool call that it adds to the history with that text and its result, then the answer.
    sealed class TextThenToolCallThenAnswer : IChatCompletionService
    {
        public IReadOnlyDictionary<string, object?> Attributes { get; } = new Dictionary<string, object?>();

        /// <summary>
        /// Throws so that any use of the non-streaming path fails the test.
        /// </summary>
        public Task<IReadOnlyList<ChatMessageContent>> GetChatMessageContentsAsync(ChatHistory chatHistory, PromptExecutionSettings? executionSettings = null, Kernel? kernel = null, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();

        public async IAsyncEnumerable<StreamingChatMessageContent> GetStreamingChatMessageContentsAsync(ChatHistory chatHistory, PromptExecutionSettings? executionSettings = null, Kernel? kernel = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            yield return new StreamingChatMessageContent(AuthorRole.Assistant, "Reading the log. ");
            // Writes the assistant turn, holding the first text and the function call, and then
            // the function's result into the caller's history between the two streamed pieces.
            chatHistory.Add(new ChatMessageContent(AuthorRole.Assistant, [new TextContent("Reading the log. "), new FunctionCallContent("get_server_task_log", "ServerTaskAIPlugin", "call_1")]));
            chatHistory.Add(new FunctionResultContent("get_server_task_log", "ServerTaskAIPlugin", "call_1", ErrorLine).ToChatMessage());
            // Yields, so the answer arrives in a later step of the stream, after the history has
            // been changed.
            await Task.Yield();
            yield return new StreamingChatMessageContent(AuthorRole.Assistant, "The script calls Write-Line, which does not exist.");
        }
    }

    sealed class Settings : IDisposable
    {
        /// <summary>
        /// The value each name had before the constructor ran, or null where it was unset.
        /// </summary>
        readonly (string Name, string? Value)[] previous;

        public Settings(params (string Name, string? Value)[] values)
        {
            // Every old value is captured before any is set, so Dispose restores what was there
            // before, even if a name is listed twice.
            previous = values.Select(v => (v.Name, Environment.GetEnvironmentVariable(v.Name))).ToArray();
            foreach (var (name, value) in values)
                Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            // Writing back null deletes a variable that did not exist before. Environment
            // variables are process-wide, so the values set here hold for everything running until
            // then.
            foreach (var (name, value) in previous)
                Environment.SetEnvironmentVariable(name, value);
        }
    }
}
