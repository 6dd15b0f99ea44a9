/*
 * Tests the ServiceNow integration inside the running server against a local fake started per test
 * instance with two credential pairs and three template names, one of them given twice. Each test
 * builds its own change-controlled project, environment, release, deployment and server task under
 * a random suffix, and saves a connection pointing at the fake. It then calls the context builder
 * and change resolver directly, posts to the connectivity endpoint over HTTP, publishes
 * approval-check events, or runs the task queue and bus in a separate scope. Outcomes are read
 * from the fake's recorded changes, the approval document and the task.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Autofac;
using LocalServiceNow;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Data.Model;
using Octopus.Server.Authentication;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Tests;

/// <summary>
/// The ServiceNow integration in the start's container, against the local ServiceNow replacement: the
/// connectivity test served by the start, changes created for change-controlled deployments (normal, refreshed once approved,
/// or standard and approved for a continuous deployment, moved on once it completes), the standard
/// change template lookup, the project settings validation, and the licence in force.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part014ServiceNowTests(ServerFactory server) : IAsyncLifetime
{
    static readonly CancellationToken None = CancellationToken.None;
    readonly string suffix = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// A child lifetime scope per test instance, disposed after the fake server in DisposeAsync.
    /// </summary>
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope();
    LocalServiceNowServer serviceNow = null!;

    /// <summary>
    /// Port 0 lets the operating system pick a free port, and BaseUrl is read from the started fake
    /// afterwards. The template names list Twice two times, which the duplicate-template test
    /// depends on.
    /// </summary>
    public async Task InitializeAsync() => serviceNow = await LocalServiceNowServer.StartAsync("http://127.0.0.1:0", ("octopus", "pa55"), ("client", "s3cret"), "Deploy web app", "Twice", "Twice");

    public async Task DisposeAsync()
    {
        await serviceNow.DisposeAsync();
        await scope.DisposeAsync();
    }

    T Get<T>() where T : notnull => scope.Resolve<T>();
    Task Add<TDocument, TKey>(TDocument document) where TDocument : class, IId<TKey> => Get<IDocumentStore<TDocument, TKey>>().Add(document, None);

    /// <summary>
    /// The connection id carries the instance suffix, so parallel instances do not overwrite each
    /// other's entry in the shared configuration.
    /// </summary>
    ServiceNowIntegrationConnection Connection(string password = "pa55") => new()
    {
        Id = "snow-" + suffix, ConnectionName = "Local", BaseUrl = serviceNow.BaseUrl, Username = "octopus", UserPassword = password.ToSensitiveString(),
        OAuthClientId = "client", OAuthClientSecret = "s3cret".ToSensitiveString()
    };

    void SaveConnection()
    {
        var store = Get<IServiceNowIntegrationConfigurationStore>();
        // Any stored configuration is reused so connections saved by other tests are kept, and
        // removing this instance's id first makes repeated calls replace the entry rather than add
        // a duplicate.
        var configuration = store.GetConfiguration() ?? new ServiceNowIntegrationConfiguration();
        configuration.IsEnabled = true;
        configuration.Connections.RemoveAll(c => c.Id == "snow-" + suffix);
        configuration.Connections.Add(Connection());
        store.SetConfiguration(configuration);
    }

    /// <summary>A change-controlled project (with these ServiceNow settings) and environment, a release, and one deployment of it.</summary>
    async Task<Deployment> Deploy(object? projectSettings = null)
    {
        SaveConnection();
        var project = new Project("Projects-" + suffix, "Web " + suffix, new SpaceId("Spaces-1"));
        // The settings are serialized into the project's extension settings under the
        // integration's key, and any settings passed in replace the default pair of
        // change-controlled flag and connection id entirely.
        project.ExtensionSettings.Add(new ExtensionSettingsValues("servicenow-integration", JObject.FromObject(projectSettings ?? new { ServiceNowChangeControlled = true, ServiceNowConnectionId = "snow-" + suffix })));
        var environment = new DeploymentEnvironmentBase("Environments-" + suffix, "Production");
        environment.ExtensionSettings.Add(new ExtensionSettingsValues("servicenow-integration", JObject.FromObject(new { ServiceNowChangeControlled = true })));
        var release = new Release(("Releases-" + suffix).ToReleaseId(), "1.2.0", project.Id.ToProjectId());
        await Add<Project, string>(project);
        await Add<DeploymentEnvironmentBase, string>(environment);
        await Add<Release, ReleaseId>(release);

        // The deployment's task id is the id of the server task added next, which carries the
        // deployment id in its arguments along with the project and environment ids.
        var deployment = new Deployment(("Deployments-" + suffix).ToDeploymentId(), "Deploy to Production", release.ProjectId, release.Id,
            environment.Id.ToDeploymentEnvironmentId(), "ServerTasks-" + suffix);
        await Add<Deployment, DeploymentId>(deployment);
        await Add<ServerTask, string>(new ServerTask(deployment.TaskId, "Deploy", JObject.FromObject(new { DeploymentId = deployment.Id.Value }), DateTimeOffset.UtcNow)
        {
            ProjectId = release.ProjectId, EnvironmentId = deployment.EnvironmentId
        });
        return deployment;
    }

    async Task<Change?> Resolve(Deployment deployment)
    {
        // Builds the integration context from the stored deployment, then asks the resolver for
        // the best change. The tests show this creates a change on the fake when none exists and
        // records an approval document for the task.
        var context = await Get<IItsmContextBuilder<ServiceNowContext>>().Create(deployment.Id, None);
        return await Get<IChangeRequestResolver<ServiceNowCreateChangeRequest, ServiceNowContext>>().FindBestChange(context, None);
    }

    async Task<HttpResponseMessage> CheckConnectivity(object request, string? userId = "Users-1")
    {
        var client = server.CreateClient();
        var message = new HttpRequestMessage(HttpMethod.Post, "/api/servicenow-integration/connectivity-test") { Content = JsonContent.Create(request) };
        if (userId != null)
        {
            // Authenticates the request with a short-lived auth cookie for the given user, and a
            // null user sends no cookie at all.
            var cookie = server.Services.GetRequiredService<IAuthCookieCreator>().CreateAuthCookies(userId, TimeSpan.FromMinutes(5)).Single();
            message.Headers.Add("Cookie", $"{cookie.Name}={cookie.Value}");
        }
        return await client.SendAsync(message);
    }

    static async Task<string> MessageOf(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        return (string)body["messages"]![0]!["message"]!;
    }

    [Fact]
    public async Task TheStartServesTheConnectivityTestForAdministratorsAgainstTheInstance()
    {
        var request = new { BaseUrl = serviceNow.BaseUrl, Username = "octopus", UserPassword = "pa55", OAuthClientId = "client", OAuthClientSecret = "s3cret" };

        // A correct request, a wrong password and a blank password each get a 200 with a message,
        // and only the caller changes the status: Users-2 and an anonymous caller both get 401.
        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(request)));
        Assert.Equal("Unable to authenticate with ServiceNow (Unauthorized)", await MessageOf(await CheckConnectivity(request with { UserPassword = "wrong" })));
        Assert.Equal("Connection details missing: UserPassword", await MessageOf(await CheckConnectivity(request with { UserPassword = "" })));
        Assert.Equal(HttpStatusCode.Unauthorized, (await CheckConnectivity(request, userId: "Users-2")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await CheckConnectivity(request, userId: null)).StatusCode);

        // A saved connection is tested with its stored password when the request gives none.
        SaveConnection();
        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(new { Id = "snow-" + suffix, request.BaseUrl, request.Username, request.OAuthClientId })));
    }

    ServerTaskApproval ApprovalOf(Deployment deployment)
        => Get<IDocumentStore<ServerTaskApproval, ServerTaskApprovalId>>().Query().Single(a => a.ServerTaskId.Value == deployment.TaskId);

    /// <summary>
    /// Looks up the fake's stored change by its number field, and Single fails if there is none or
    /// more than one.
    /// </summary>
    JsonObject OnServiceNow(string number) => serviceNow.Changes.Single(c => (string?)c["number"] == number);

    [Fact]
    public async Task AChangeControlledDeploymentIsFailedByTheQueueWithoutALicence()
    {
        var deployment = await Deploy();
        await using var own = server.BeginScopeWithOwnTaskQueue();

        await own.Resolve<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);

        var task = await Get<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, None);
        Assert.Equal(ServerTaskState.Failed, task.State);
        // With no licence for the integration in force, the queue fails the task and logs why
        // before any change is made, as the empty change list confirms.
        Assert.Contains("ServiceNow Integration licence feature is missing or expired", task.ErrorMessage);
        var log = (Octopus.Core.Diagnostics.TaskLogFactory.TaskLog)own.Resolve<Octopus.Core.Diagnostics.TaskLogFactory>().Get(new(deployment.TaskId));
        Assert.Contains(log.Entries, e => e.Message.Contains("ServiceNow Integration licence feature is missing or expired"));
        Assert.Empty(serviceNow.Changes);
    }

    [Fact]
    public async Task ANormalChangeIsCreatedForAChangeControlledDeploymentFoundByTitleAndNumberAndRefreshedOnceApproved()
    {
        var deployment = await Deploy();

        var change = (await Resolve(deployment))!;

        // The resolver builds this title from the project name, release version and environment
        // name, and it becomes both the change's description and its short description on the
        // fake.
        var title = $"Octopus: Deploy \"Web {suffix}\" version 1.2.0 to \"Production\"";
        Assert.Equal((title, ChangeRequestApprovalState.AwaitingApproval), (change.Description, change.State));
        // A normal change, with the state number compared exactly as the fake stores it.
        Assert.Equal(("normal", title, -5), ((string)OnServiceNow(change.Number)["type"]!, (string)OnServiceNow(change.Number)["short_description"]!, (int)OnServiceNow(change.Number)["state"]!));
        // The approval document links the task to this connection and to the change's Id, which is
        // the system id used on the fake.
        Assert.Equal(("snow-" + suffix, change.Id), (ApprovalOf(deployment).ConnectionId, ApprovalOf(deployment).ApprovalId));

        var changes = await Get<IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>>>().Create(Connection(), None);
        Assert.Equal(change.Number, (await changes.FindByTitle(title, None)).Single().Number);
        Assert.Equal(change.Id, (await changes.GetByChangeNumber(change.Number, None))!.Id);
        // A query that has the stored title as its prefix finds nothing.
        Assert.Empty(await changes.FindByTitle(title + " again", None));

        // Approved on ServiceNow: the next check refreshes the approval's change.
        await MoveOnServiceNow(change.Id, "Assess", "Authorize", "Scheduled", "Implement");
        var approval = ApprovalOf(deployment);
        approval.LastModifiedTime = null;
        await Get<IDomainEventPublisher>().Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(approval), None);
        // After the four moves made above, the check refreshes the approval's stored change, which
        // now reads as approved.
        Assert.Equal(ChangeRequestApprovalState.Approved, ApprovalOf(deployment).Change.State);

        // Its task deleted: the next check completes the approval instead of polling on.
        var tasks = Get<IDocumentStore<ServerTask, string>>();
        await tasks.Remove(await tasks.GetAsync(deployment.TaskId, None), None);
        await Get<IDomainEventPublisher>().Publish(new ServerTaskApprovalCheckTimeHasPassedDomainEvent(ApprovalOf(deployment)), None);
        // This second check publishes the approval as re-read, without clearing its last-modified
        // time.
        Assert.True(ApprovalOf(deployment).IsComplete);
    }

    /// <summary>Moves a change through these states on ServiceNow, as its approvers do.</summary>
    async Task MoveOnServiceNow(string sysId, params string[] states)
    {
        using var http = new HttpClient { BaseAddress = new Uri(serviceNow.BaseUrl) };
        // Gets a bearer token from the fake's token endpoint with the password grant, using the
        // same credentials the saved connection holds.
        var token = await (await http.PostAsync("/oauth_token.do", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = "octopus", ["password"] = "pa55", ["client_id"] = "client", ["client_secret"] = "s3cret"
        }))).Content.ReadFromJsonAsync<JsonObject>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", (string)token!["access_token"]!);
        // Each state is sent as its own PATCH in the order given, and the first non-success
        // response fails the test.
        foreach (var state in states)
            (await http.PatchAsJsonAsync($"/api/sn_chg_rest/change/{sysId}", new { state })).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task AContinuousDeploymentGetsAnApprovedStandardChangeWithWorkNotesThatIsClosedOnceItCompletes()
    {
        // A standard template name and an automatic transition target make the resolver create a
        // standard change instead of a normal one.
        var deployment = await Deploy(new
        {
            ServiceNowChangeControlled = true, ServiceNowConnectionId = "snow-" + suffix, StandardChangeTemplateName = "Deploy web app", AutomaticStateTransitionTarget = "Closed"
        });

        var change = (await Resolve(deployment))!;

        Assert.Equal(ChangeRequestApprovalState.Approved, change.State);
        // The standard change is approved as soon as it is resolved, and the fake holds it with a
        // different state number than the normal change.
        Assert.Equal(("standard", -1), ((string)OnServiceNow(change.Number)["type"]!, (int)OnServiceNow(change.Number)["state"]!));

        await using var own = server.BeginScopeWithOwnTaskQueue();
        // Deployment events go through the separate scope's bus, which is pumped until empty after
        // each event.
        var bus = own.Resolve<Octopus.Server.ServiceBus.InProcessServiceBus>();
        foreach (var eventType in new[] { DeploymentEventType.Started, DeploymentEventType.Completed })
        {
            // Checked before each event, so starting the deployment is shown to leave the change's
            // state as it was, and only completion moves it.
            Assert.Equal(-1, (int)OnServiceNow(change.Number)["state"]!);
            // Each event carries the deployment's task id as its correlation id.
            bus.Enqueue(new DeploymentEvent(deployment.Id, eventType, new CorrelationId(deployment.TaskId)));
            while (await bus.DispatchNext(None))
            {
            }
        }

        // After completion the change is in the state the Closed target leads to, with a
        // successful close code and exactly one work note about the outcome.
        Assert.Equal((3, "successful"), ((int)OnServiceNow(change.Number)["state"]!, (string)OnServiceNow(change.Number)["close_code"]!));
        Assert.Contains("completed successfully", (string)OnServiceNow(change.Number)["work_notes"]!.AsArray().Single()!);
    }

    [Fact]
    public async Task AStandardChangeNeedsExactlyOneActiveTemplateOfItsName()
    {
        var changes = await Get<IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>>>().Create(Connection(), None);
        // Creates changes directly through the change service, bypassing the resolver, and the
        // fields dictionary becomes fields on the stored change, as the description check shows.
        Task<Change?> Create(string template) => changes.Create(new ServiceNowCreateChangeRequest("Deploy", "Standard", new Dictionary<string, string> { ["description"] = "By template" }, template), None);

        Assert.Equal("By template", (string)OnServiceNow((await Create("Deploy web app"))!.Number)["description"]!);
        // Both zero active templates of a name and two active templates of one name throw
        // ArgumentException, each with its own message.
        Assert.Equal("No active standard change template exists with the name \"Missing\"", (await Assert.ThrowsAsync<ArgumentException>(() => Create("Missing"))).Message);
        Assert.Equal("Multiple active standard change templates exist with the name \"Twice\"", (await Assert.ThrowsAsync<ArgumentException>(() => Create("Twice"))).Message);
    }

    [Fact]
    public void ChangeControlledProjectSettingsNeedAConnectionAndATemplateForAutomaticTransition()
    {
        // The validator for the project modify command is resolved from the container and checks
        // the integration's extension settings.
        var validator = Get<FluentValidation.IValidator<ModifyProjectCommand>>();
        IEnumerable<string> Validate(object settings) => validator.Validate(new ModifyProjectCommand("Projects-1".ToProjectId(), [
            new ExtensionSettingsValues("servicenow-integration", JObject.FromObject(settings))
        ])).Errors.Select(e => e.ErrorMessage);

        // An automatic transition on a change-controlled project needs both a connection and a
        // template name, and the errors come in this order.
        Assert.Equal(["ServiceNow connection must be selected.", "A standard change template name must be specified in order to enable Automatic Transition."],
            Validate(new { ServiceNowChangeControlled = true, AutomaticStateTransitionTarget = "Review" }));
        Assert.Empty(Validate(new { ServiceNowChangeControlled = true, ServiceNowConnectionId = "snow-1", StandardChangeTemplateName = "Deploy web app", AutomaticStateTransitionTarget = "Review" }));
        // When the project is not change-controlled, the same transition setting raises no errors.
        Assert.Empty(Validate(new { ServiceNowChangeControlled = false, AutomaticStateTransitionTarget = "Review" }));
    }
}
