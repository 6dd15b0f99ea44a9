/*
 * Checks the ITSM change-control code against the shared test server. Approval states and windows
 * go through CanDeployCalculator, and its result goes through the server's status message
 * generator. The server's change selector is given mixed lists of changes, and the settings
 * validator is built directly with in-test validators. The last test stores a project,
 * environment, release, frozen process, deployment, runbook run and two server tasks, then takes
 * one pass of a private task queue and drains the in-process bus. Its in-test handlers and
 * appender record what reached them.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Diagnostics;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.ServiceBus;
using Octopus.Server.Tasks;
using Octopus.Time;
using FluentValidation;

namespace Octopus.Tests;

/// <summary>
/// The ITSM engine's decisions: run, wait or terminate for a change, which change wins, the
/// status text for each decision, and the project settings validation.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part002ItsmCoreTests(ServerFactory server)
{
    /// <summary>
    /// Read once and shared by every change built here. Windows are placed whole hours away from
    /// it, leaving margin for any time that passes before the calculator reads its Clock.
    /// </summary>
    static readonly DateTimeOffset Now = DateTimeOffset.Now;

    /// <summary>
    /// With the default offsets, the window began an hour before Now and ends an hour after, so it
    /// is open. The number fills both of the first two constructor arguments.
    /// </summary>
    static Change NewChange(string number, ChangeRequestApprovalState state, int startInHours = -1, int endInHours = 1)
        => new(number, number, "Deploy", state, true) { PlannedStart = Now.AddHours(startInHours), PlannedEnd = Now.AddHours(endInHours) };

    /// <summary>
    /// Offsets are hours from Now. (-1, 1) is inside the window, (1, 2) is before it and (-2, -1)
    /// is after it. Approved runs inside the window, waits before it and terminates after it.
    /// Pending or AwaitingApproval waits while the window is open or ahead and terminates once it
    /// has passed. Rejected and Closed terminate even inside the window.
    /// </summary>
    [Theory]
    [InlineData(ChangeRequestApprovalState.Approved, -1, 1, CanDeployResponseAction.Run, "'CHG1' has authorised this task to proceed")]
    [InlineData(ChangeRequestApprovalState.Approved, 1, 2, CanDeployResponseAction.Wait, "'CHG1' is awaiting its planned time window")]
    [InlineData(ChangeRequestApprovalState.Approved, -2, -1, CanDeployResponseAction.Terminate, "'CHG1' is after its planned time window")]
    [InlineData(ChangeRequestApprovalState.AwaitingApproval, -1, 1, CanDeployResponseAction.Wait, "'CHG1' is awaiting approval")]
    [InlineData(ChangeRequestApprovalState.Pending, 1, 2, CanDeployResponseAction.Wait, "'CHG1' is awaiting approval and its planned time window")]
    [InlineData(ChangeRequestApprovalState.Pending, -2, -1, CanDeployResponseAction.Terminate, "'CHG1' is not approved and is after its planned time window")]
    [InlineData(ChangeRequestApprovalState.Rejected, -1, 1, CanDeployResponseAction.Terminate, "'CHG1' is rejected")]
    [InlineData(ChangeRequestApprovalState.Closed, -1, 1, CanDeployResponseAction.Terminate, "'CHG1' has progressed beyond its implementation state")]
    public void EachApprovalStateAndWindowGivesItsActionAndStatusText(ChangeRequestApprovalState state, int startInHours, int endInHours, CanDeployResponseAction expected, string text)
    {
        var change = NewChange("CHG1", state, startInHours, endInHours);
        // The calculator is built here with a new Clock; only the message generator is taken from
        // the server.
        var result = new CanDeployCalculator(new Clock()).Calculate(change);

        Assert.Equal(expected, result.Action);
        // The generator gets the calculator's action, the change and its metadata. Every expected
        // text follows the prefix "Change request ".
        var message = server.Services.GetRequiredService<IServerTaskStatusMessageGenerator>()
            .Generate(new ApprovalCheckResult(result.Action, change, result.Metadata!));
        Assert.Equal("Change request " + text, message.Message);
    }

    [Fact]
    public void ARunnableChangeWinsOverAHigherWaitingOneAndTheHighestWaitingOneWinsOtherwise()
    {
        var selector = server.Services.GetRequiredService<IChangeSelector>();
        var run = NewChange("CHG0000009", ChangeRequestApprovalState.Approved);
        var wait = NewChange("CHG0000010", ChangeRequestApprovalState.Pending);
        var higherWait = NewChange("CHG0000011", ChangeRequestApprovalState.AwaitingApproval);
        var rejected = NewChange("CHG0000012", ChangeRequestApprovalState.Rejected);

        // CHG0000009 is the lowest number but the only approved change inside its window, so it
        // beats the waiting CHG0000010 and CHG0000011.
        Assert.Same(run, selector.SelectBestChange([wait, run, higherWait, rejected]));
        // With no runnable change, the waiting one with the higher number, CHG0000011, is chosen.
        Assert.Same(higherWait, selector.SelectBestChange([wait, higherWait, rejected]));
        // A list holding only a rejected change gives null, not the rejected change.
        Assert.Null(selector.SelectBestChange([rejected]));
    }

    [Fact]
    public void WithNoChangeTheTaskWaitsForOne()
    {
        // The change and metadata are null here, so the wait text has to come from the action
        // alone. This uses GenerateMarkdown rather than Generate.
        var message = server.Services.GetRequiredService<IServerTaskStatusMessageGenerator>()
            .GenerateMarkdown(new ApprovalCheckResult(CanDeployResponseAction.Wait, null!, null!));

        Assert.Equal(ServerTaskMessageCategory.Wait, message.Category);
        Assert.Equal("Waiting on a change request to be created and approved", message.Message);
    }

    [Fact]
    public void ProjectSettingsAreCheckedByEveryValidatorOfTheirExtension()
    {
        // Two validators check the "itsm" settings. The "other" validator has no settings in the
        // command, and the single expected error shows that it is not run.
        var validator = new ModifyProjectCommandValidator([
            new RequiredSetting("itsm", "ConnectionId"), new RequiredSetting("itsm", "Template"), new RequiredSetting("other", "Unused")
        ]);
        // The itsm settings have Template but not ConnectionId, and "unvalidated" has no
        // validator. One error is therefore expected: the missing ConnectionId.
        var command = new ModifyProjectCommand("Projects-1".ToProjectId(), [
            new ExtensionSettingsValues("itsm", JObject.Parse("""{ "Template": "Standard" }""")),
            new ExtensionSettingsValues("unvalidated", JObject.Parse("{}"))
        ]);

        var result = validator.Validate(command);

        Assert.Equal(["ConnectionId is required"], result.Errors.Select(e => e.ErrorMessage));
    }

    /// <summary>A provider's validator: fails when the named setting is absent.</summary>
    class RequiredSetting(string extensionId, string name) : IProjectExtensionSettingsValidator
    {
        public string ExtensionId => extensionId;

        /// <summary>
        /// A JObject indexed by an absent property name gives null, so each missing setting yields
        /// exactly one message.
        /// </summary>
        public IEnumerable<string> Validate(JToken projectSettingsToken)
            => projectSettingsToken[name] is null ? [$"{name} is required"] : [];
    }

    [Fact]
    public async Task TheStartAndTheEndOfAnExecutionsTaskReachTheStartAndWorkNotesHandlersOverTheBus()
    {
        // The first eight hex digits of a new GUID tag every id in this test. This keeps its
        // documents, tasks and notes apart from those of other tests on the shared server.
        var id = Guid.NewGuid().ToString("N")[..8];
        var notes = new RecordingWorkNotesAppender();
        // The scope registers the start and work-notes handlers as event handlers, the recording
        // appender and a precondition. The precondition fails only the runbook run's task, so the
        // deployment ends Completed and the run ends Failed.
        await using var scope = server.BeginScopeWithOwnTaskQueue(builder =>
        {
            builder.RegisterType<StartHandler>().As<IEventuallyHandleEvent<DeploymentEvent>>();
            builder.RegisterType<WorkNotesHandler>().As<IEventuallyHandleEvent<DeploymentEvent>>().As<IEventuallyHandleEvent<RunbookRunEventV2>>();
            builder.RegisterInstance(notes).As<IWorkNotesAppender>();
            builder.RegisterInstance(new FailsTask("ServerTasks-run" + id)).As<ITaskPrecondition>();
        });
        var project = new Project("Projects-" + id, "Web " + id, new SpaceId("Spaces-1"));
        var environment = new DeploymentEnvironmentBase("Environments-" + id, "Production");
        var release = new Release(("Releases-" + id).ToReleaseId(), "1.0.0", project.Id.ToProjectId());
        await scope.Resolve<IDocumentStore<Project, string>>().Add(project, CancellationToken.None);
        await scope.Resolve<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(environment, CancellationToken.None);
        await scope.Resolve<IDocumentStore<Release, ReleaseId>>().Add(release, CancellationToken.None);
        var process = new DeploymentProcess("deploymentprocess-" + project.Id + "-s1", project.SpaceId, release.ProjectId) { IsFrozen = true };
        await scope.Resolve<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>().Add(process, CancellationToken.None);
        var deployment = new Deployment(("Deployments-" + id).ToDeploymentId(), "Deploy", release.ProjectId, release.Id, environment.Id.ToDeploymentEnvironmentId(), "ServerTasks-deploy" + id) { DeploymentProcessId = process.Id.Value };
        var run = new RunbookRun("RunbookRuns-" + id, "Run", "Restart", "RunbookSnapshots-1", release.ProjectId, environment.Id.ToDeploymentEnvironmentId(), "ServerTasks-run" + id);
        await scope.Resolve<IDocumentStore<Deployment, DeploymentId>>().Add(deployment, CancellationToken.None);
        await scope.Resolve<IDocumentStore<RunbookRun, string>>().Add(run, CancellationToken.None);
        var tasks = scope.Resolve<IDocumentStore<ServerTask, string>>();
        // Each task's arguments name the document it executes (DeploymentId or RunbookRunId). Its
        // id is the TaskId already stored on that deployment or run.
        await tasks.Add(new ServerTask(deployment.TaskId, "Deploy", JObject.FromObject(new { DeploymentId = deployment.Id.Value }), DateTimeOffset.UtcNow), CancellationToken.None);
        await tasks.Add(new ServerTask(run.TaskId, "RunbookRun", JObject.FromObject(new { RunbookRunId = run.Id }), DateTimeOffset.UtcNow), CancellationToken.None);

        // After one pass of the scope's own queue, DispatchNext is called until it returns false.
        // Every event raised by the two tasks is then handled before the assertions.
        await scope.Resolve<ServerTaskQueue>().RunPass(CancellationToken.None);
        while (await scope.Resolve<InProcessServiceBus>().DispatchNext(CancellationToken.None))
        {
        }

        // The cast exposes the Entries of the deployment task's log, where StartLineAppender wrote
        // its line.
        var log = (TaskLogFactory.TaskLog)scope.Resolve<TaskLogFactory>().Get(new(deployment.TaskId));
        Assert.Contains(log.Entries, e => e.Message == $"{deployment.TaskId} started");
        // Notes are filtered by this test's id and sorted, so notes from other tests and the order
        // of dispatch don't matter. "Deployments-…" sorts before "RunbookRuns-…".
        Assert.Equal([$"{deployment.Id} {DeploymentEventType.Completed}", $"{run.Id} {RunbookRunEventType.Failed}"], notes.Notes.Where(n => n.Contains(id)).Order());
    }

    /// <summary>A provider's start handler, with an appender that writes the execution's task id.</summary>
    class StartHandler(ITaskLogFactory taskLogFactory, IDocumentStore<Deployment, DeploymentId> deployments, ISystemLog systemLog)
        : ChangeControlledDeploymentStartHandlerBase(taskLogFactory, deployments, new StartLineAppender(), systemLog);

    /// <summary>
    /// Writes "&lt;task id&gt; started" to the task log it is given, which the test looks for in
    /// the deployment task's log.
    /// </summary>
    class StartLineAppender : IStartTaskLogAppender
    {
        public Task AppendToTaskLog(IExecution execution, ITaskLog taskLog, CancellationToken ctx)
        {
            taskLog.Info($"{execution.TaskId} started");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Registered for both deployment and runbook run events. It adds nothing to its base class.
    /// </summary>
    class WorkNotesHandler(IReadOnlyDocumentStore<Deployment, DeploymentId> deployments, IReadOnlyDocumentStore<RunbookRun, string> runs, IWorkNotesAppender appender, ISystemLog systemLog)
        : WorkNotesAppenderEventHandler(deployments, runs, appender, systemLog);

    /// <summary>
    /// Keeps each note as "&lt;id&gt; &lt;event type&gt;" in memory for the final assertion.
    /// </summary>
    class RecordingWorkNotesAppender : IWorkNotesAppender
    {
        public List<string> Notes { get; } = [];

        public Task AppendWorkNotes(Deployment deployment, DeploymentEventType eventType, CancellationToken cancellationToken)
        {
            Notes.Add($"{deployment.Id} {eventType}");
            return Task.CompletedTask;
        }

        public Task AppendWorkNotes(RunbookRun runbookRun, RunbookRunEventType eventType, CancellationToken cancellationToken)
        {
            Notes.Add($"{runbookRun.Id} {eventType}");
            return Task.CompletedTask;
        }
    }

    /// <summary>Fails the one task named, and lets the others run.</summary>
    class FailsTask(string taskId) : ITaskPrecondition
    {
        public string PreconditionName => "Test";

        public Task Initialise(ServerTask task, CancellationToken cancellationToken) => Task.CompletedTask;

        /// <summary>
        /// Initialise does nothing. Check fails the task with the given id and gives RunNow for
        /// every other task.
        /// </summary>
        public Task<TaskPreconditionCheckResult> Check(ServerTask task, CancellationToken cancellationToken)
            => Task.FromResult(task.Id == taskId ? TaskPreconditionCheckResult.Fail("refused", PreconditionName) : TaskPreconditionCheckResult.RunNow(PreconditionName));
    }
}
