/*
 * Runs the Jira Service Management change gate inside the server's container against a local JSM
 * server started for each test. InitializeAsync starts that server with one user and two service
 * desks, then saves a connection to it. DisposeAsync turns the integration off, stops the local
 * server and ends the Autofac scope. Deploy seeds a change-controlled project, environment and
 * release, and DeployAgain adds a deployment with its variable set and server task. Resolve builds
 * the JSM context for a deployment and asks the resolver for the best change. The tests cover
 * creating and reusing requests, work notes, refusals, the connectivity route, the licence
 * precondition and settings validation.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Autofac;
using JiraServiceManagement;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;
using Octopus.Server.MessageContracts;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

/// <summary>
/// The Jira Service Management change gate in the start's container, against the local
/// replacement of Jira Service Management (stubs/JiraServiceManagement): a change-controlled
/// deployment's change request is created there and found again.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part023JiraServiceManagementTests(ServerFactory server) : IAsyncLifetime
{
    const string User = "alice@example.com";
    const string Token = "t0ken";
    static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// The first eight hex characters of a fresh Guid. They keep ids and names unique for each test
    /// instance on the shared server, since xUnit builds a new instance for every test.
    /// </summary>
    readonly string suffix = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// A child Autofac scope that every Get call resolves through. It is disposed last in
    /// DisposeAsync.
    /// </summary>
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope();
    /// <summary>
    /// Assigned in InitializeAsync. It stays null! until then.
    /// </summary>
    LocalJiraServiceManagement jsm = null!;
    Connection connection = null!;

    T Get<T>() where T : notnull => scope.Resolve<T>();
    /// <summary>
    /// Resolves the document store for the given document and key types and adds the document
    /// without cancellation.
    /// </summary>
    Task Add<TDocument, TKey>(TDocument document) where TDocument : class, IId<TKey> => Get<IDocumentStore<TDocument, TKey>>().Add(document, None);
    IJiraServiceManagementIntegrationConfigurationStore Configuration => Get<IJiraServiceManagementIntegrationConfigurationStore>();

    public async Task InitializeAsync()
    {
        // Each desk entry pairs a key with a desk name. The tests expect request numbers to start
        // with the key, for example ITOPS- for "IT Operations" and HR- for "People".
        jsm = await LocalJiraServiceManagement.Start(new Dictionary<string, string> { [User] = Token }, ["ITOPS:IT Operations", "HR:People"]);
        // The connection's base URL points at the replacement.
        connection = new Connection { Id = "JsmConnections-" + suffix, ConnectionName = "Local", BaseUrl = jsm.BaseAddress.ToString(), Username = User, Token = Token.ToSensitiveString() };
        // A stored configuration is extended rather than replaced, so connections saved before
        // stay in it. A new configuration is made when none is stored.
        var configuration = Configuration.GetConfiguration() ?? new JiraServiceManagementIntegrationConfiguration();
        configuration.Connections.Add(connection);
        // The configuration is saved back so the connection can later be found by its id.
        Configuration.SetConfiguration(configuration);
    }

    /// <summary>The integration is left off for the other tests of the shared server.</summary>
    public async Task DisposeAsync()
    {
        Configuration.SetIsEnabled(false);
        await jsm.DisposeAsync();
        scope.Dispose();
    }

    /// <summary>A deployment of a project and environment under JSM change control.</summary>
    async Task<Deployment> Deploy()
    {
        // The project lives in Spaces-1. Its settings are keyed by the integration's SingletonId
        // and name the desk in lower case, yet the created request is still expected under ITOPS-,
        // so the desk name is matched without regard to case.
        var project = new Project("Projects-" + suffix, "Web " + suffix, new SpaceId("Spaces-1"));
        project.ExtensionSettings.Add(new ExtensionSettingsValues(JiraServiceManagementIntegrationConfigurationStore.SingletonId,
            JObject.FromObject(new { JsmChangeControlled = true, JsmConnectionId = connection.Id, ServiceDeskProjectName = "it operations" })));
        var environment = new DeploymentEnvironmentBase("Environments-" + suffix, "Production");
        // The environment is flagged as change-controlled as well as the project.
        environment.ExtensionSettings.Add(new ExtensionSettingsValues(JiraServiceManagementIntegrationConfigurationStore.SingletonId, JObject.FromObject(new { JsmChangeControlled = true })));
        // Version 1.2.0 reappears in the expected request description.
        var release = new Release(("Releases-" + suffix).ToReleaseId(), "1.2.0", project.Id.ToProjectId());
        await Add<Project, string>(project);
        await Add<DeploymentEnvironmentBase, string>(environment);
        await Add<Release, ReleaseId>(release);
        return await DeployAgain(release);
    }

    async Task<Deployment> DeployAgain(Release release)
    {
        // A fresh number for each deployment, so a redeployment of the same release gets distinct
        // deployment, task and variable set ids.
        var number = Guid.NewGuid().ToString("N")[..8];
        var deployment = new Deployment(("Deployments-" + number).ToDeploymentId(), "Deploy to Production", release.ProjectId, release.Id,
            ("Environments-" + suffix).ToDeploymentEnvironmentId(), "ServerTasks-" + number) { ManifestVariableSetId = "Variables-" + number };
        // An empty variable set is stored under the deployment's manifest id.
        await Add<VariableSet, VariableSetIdentifier>(new VariableSet(new VariableSetDatabaseId(deployment.ManifestVariableSetId)));
        await Add<Deployment, DeploymentId>(deployment);
        // The task body carries the deployment id, and the task's project and environment match
        // the deployment.
        await Add<ServerTask, string>(new ServerTask(deployment.TaskId, "Deploy", JObject.FromObject(new { DeploymentId = deployment.Id.Value }), DateTimeOffset.UtcNow)
        {
            ProjectId = release.ProjectId, EnvironmentId = deployment.EnvironmentId
        });
        return deployment;
    }

    async Task<Change?> Resolve(Deployment deployment)
    {
        // The context is built by deployment id from the stored documents, so everything
        // DeployAgain adds must already be in the stores.
        var context = await Get<IItsmContextBuilder<JsmContext>>().Create(deployment.Id, None);
        return await Get<IChangeRequestResolver<JsmCreateChangeRequest, JsmContext>>().FindBestChange(context, None);
    }

    [Fact]
    public async Task AChangeRequestIsCreatedOnTheReplacementAndFoundAgain()
    {
        var first = await Deploy();
        var created = await Resolve(first);
        // The ITOPS prefix comes from the key of the desk named in the project settings.
        Assert.StartsWith("ITOPS-", created!.Number);
        Assert.Equal($"Octopus: Deploy \"Web {suffix}\" version 1.2.0 to \"Production\"", created.Description);
        Assert.Equal(ChangeRequestApprovalState.Pending, created.State);
        // The approval for the deployment's task records which connection the request was made
        // through.
        var approval = Get<IDocumentStore<ServerTaskApproval, ServerTaskApprovalId>>().Query().Single(a => a.ServerTaskId.Value == first.TaskId);
        Assert.Equal(connection.Id, approval.ConnectionId);

        // A redeployment of the release reads the same request back by its id.
        var release = await Get<IDocumentStore<Release, ReleaseId>>().GetAsync(first.ReleaseId, None);
        // A second deployment of the same release resolves to the same request number, so no new
        // request is created.
        Assert.Equal(created.Number, (await Resolve(await DeployAgain(release)))!.Number);

        // The open requests are searched by their summary.
        var changes = await Get<IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>>>().Create(connection, None);
        // A search by the exact description finds exactly the one request. An unrelated title
        // finds none.
        Assert.Equal(created.Number, Assert.Single(await changes.FindByTitle(created.Description, None)).Number);
        Assert.Empty(await changes.FindByTitle("Octopus: Deploy \"Other\"", None));
    }

    [Fact]
    public async Task TheEndOfAChangeControlledDeploymentIsNotedOnItsRequest()
    {
        var deployment = await Deploy();
        var change = await Resolve(deployment);
        // The integration is switched on only after the change is resolved, and before the handler
        // runs.
        Configuration.SetIsEnabled(true);
        // The handler is picked by its concrete type out of all handlers of DeploymentEvent.
        var handler = Get<IEnumerable<IEventuallyHandleEvent<DeploymentEvent>>>().OfType<JsmWorkNotesAppenderEventHandler>().Single();

        // A Failed event whose correlation id is the deployment's task id.
        await handler.Handle(new DeploymentEvent(deployment.Id, DeploymentEventType.Failed, new CorrelationId(deployment.TaskId)), None);

        using var http = Jsm();
        // Reads the request's comments straight from the local server and checks the first one.
        var note = JsonNode.Parse(await http.GetStringAsync($"rest/servicedeskapi/request/{change!.Number}/comment"))!["values"]![0]!;
        Assert.StartsWith("Deployment failed", (string)note["body"]!);
        Assert.Contains($"Project: Web {suffix}", (string)note["body"]!);
        Assert.True((bool)note["public"]!);
    }

    [Fact]
    public async Task TheRequestIsRefusedForAnUnknownServiceDeskOrWithABadToken()
    {
        var factory = Get<IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>>>();
        var requests = Get<IChangeRequestFactory<JsmCreateChangeRequest, JsmContext>>();
        // The cast reaches the overload that takes a connection, a desk name and a summary. An
        // unknown desk throws a plain Exception with the checked message.
        var unknown = await Assert.ThrowsAsync<Exception>(() => ((JsmChangeRequestFactory)requests).Create(connection, "Facilities", "A change", None));
        Assert.Equal("Service Desk Project 'Facilities' could not be found.", unknown.Message);

        // The request for the "People" desk is built once and sent twice below.
        var request = await ((JsmChangeRequestFactory)requests).Create(connection, "People", "A change", None);
        // The deep clone carries the wrong token, while the original connection keeps the right
        // one for the last call.
        var badToken = connection.DeepClone();
        badToken.Token = "wrong".ToSensitiveString();
        var refused = await factory.Create(badToken, None);
        await Assert.ThrowsAsync<HttpRequestException>(() => refused.Create(request, None));
        // The same request sent with the right token is created under the HR key.
        Assert.StartsWith("HR-", (await (await factory.Create(connection, None)).Create(request, None)).Number);
    }

    /// <summary>A client of the replacement, signed in as its user.</summary>
    HttpClient Jsm()
    {
        var http = new HttpClient { BaseAddress = jsm.BaseAddress };
        // Basic authentication is the UTF-8 text "user:token" in Base64.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{User}:{Token}")));
        return http;
    }

    /// <summary>
    /// Posts a connectivity test to the server. By default the request carries an auth cookie for
    /// Users-1 that is valid for five minutes, and a null userId sends no cookie. Single requires
    /// exactly one cookie from the creator.
    /// </summary>
    async Task<HttpResponseMessage> CheckConnectivity(object request, string? userId = "Users-1")
    {
        var message = new HttpRequestMessage(HttpMethod.Post, "/api/jiraservicemanagement-integration/connectivity-test") { Content = JsonContent.Create(request) };
        if (userId != null)
        {
            var cookie = server.Services.GetRequiredService<IAuthCookieCreator>().CreateAuthCookies(userId, TimeSpan.FromMinutes(5)).Single();
            message.Headers.Add("Cookie", $"{cookie.Name}={cookie.Value}");
        }
        return await server.CreateClient().SendAsync(message);
    }

    /// <summary>
    /// Asserts a 200 status and returns the first message. Failed checks are therefore reported in
    /// the body of a successful response.
    /// </summary>
    static async Task<string> MessageOf(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["messages"]![0]!["message"]!;
    }

    [Fact]
    public async Task TheStartServesTheConnectivityTestForAdministratorsAgainstTheReplacement()
    {
        // An anonymous object, so each with-expression below changes just one property.
        var request = new { BaseUrl = jsm.BaseAddress.ToString(), Username = User, Token };

        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(request)));
        var refused = await MessageOf(await CheckConnectivity(request with { Token = "wrong" }));
        Assert.StartsWith("Failed: ", refused);
        Assert.EndsWith("(Unauthorized)", refused);
        // An empty token is reported as missing detail rather than tried against the server.
        Assert.Equal("Connection details missing: Token", await MessageOf(await CheckConnectivity(request with { Token = "" })));
        // A cookie for Users-2 gets 401, while Users-1 is answered.
        Assert.Equal(HttpStatusCode.Unauthorized, (await CheckConnectivity(request, userId: "Users-2")).StatusCode);

        // A saved connection is tested with its stored token when the request gives none.
        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(new { connection.Id, request.BaseUrl, request.Username })));
        // An id with no saved connection is named in the reply message.
        Assert.Equal("Could not find connection with Id 'JsmConnections-none'", await MessageOf(await CheckConnectivity(new { Id = "JsmConnections-none", request.BaseUrl, request.Username })));
    }

    [Fact]
    public async Task WithoutALicenceTheGateFailsAChangeControlledDeploymentBeforeAnyRequestIsMade()
    {
        // The integration is switched on before the deployment is made.
        Configuration.SetIsEnabled(true);
        var deployment = await Deploy();
        var task = await Get<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, None);
        var precondition = Get<IEnumerable<ITaskPrecondition>>().OfType<JsmServerTaskPrecondition>().Single();

        // The precondition's Initialise throws a DomainException about the licence.
        var error = await Assert.ThrowsAsync<DomainException>(() => precondition.Initialise(task, None));

        Assert.Contains("Jira Service Management Integration licence feature is missing or expired", error.Message);
        using var http = Jsm();
        // Searching the local server by the suffix finds no requests, so none was created.
        Assert.Contains("\"size\":0", await http.GetStringAsync($"rest/servicedeskapi/request?searchTerm={suffix}"));
    }

    [Fact]
    public void TheProjectSettingsOfAChangeControlledProjectNeedAConnectionAndAServiceDesk()
    {
        // The validator is picked by the integration's extension id.
        var validator = Get<IEnumerable<IProjectExtensionSettingsValidator>>().Single(v => v.ExtensionId == JiraServiceManagementIntegrationConfigurationStore.SingletonId);

        // A connection id of only white space counts as not selected, and a missing desk name is
        // reported as well. Both messages come back in this order.
        Assert.Equal(new[] { "Jira Service Management connection must be selected.", "Jira Service Management Service Desk Project must be specified." },
            validator.Validate(JObject.FromObject(new { JsmChangeControlled = true, JsmConnectionId = " " })));
        // With change control off, no other setting is required.
        Assert.Empty(validator.Validate(JObject.FromObject(new { JsmChangeControlled = false })));
        Assert.Empty(validator.Validate(JObject.FromObject(new { JsmChangeControlled = true, JsmConnectionId = connection.Id, ServiceDeskProjectName = "IT Operations" })));
    }
}
