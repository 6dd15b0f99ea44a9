using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Autofac;
using LocalServiceNow;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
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
/// connectivity test served by the start, changes created for change-controlled deployments (normal,
/// or standard and approved for a continuous deployment, moved on once it completes), the standard
/// change template lookup, the project settings validation, and the licence in force.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part014ServiceNowTests(ServerFactory server) : IAsyncLifetime
{
    static readonly CancellationToken None = CancellationToken.None;
    readonly string suffix = Guid.NewGuid().ToString("N")[..8];
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope();
    LocalServiceNowServer serviceNow = null!;

    public async Task InitializeAsync() => serviceNow = await LocalServiceNowServer.StartAsync("http://127.0.0.1:0", ("octopus", "pa55"), ("client", "s3cret"), "Deploy web app", "Twice", "Twice");

    public async Task DisposeAsync()
    {
        await serviceNow.DisposeAsync();
        await scope.DisposeAsync();
    }

    T Get<T>() where T : notnull => scope.Resolve<T>();
    Task Add<TDocument, TKey>(TDocument document) where TDocument : class, IId<TKey> => Get<IDocumentStore<TDocument, TKey>>().Add(document, None);

    ServiceNowIntegrationConnection Connection(string password = "pa55") => new()
    {
        Id = "snow-" + suffix, ConnectionName = "Local", BaseUrl = serviceNow.BaseUrl, Username = "octopus", UserPassword = password.ToSensitiveString(),
        OAuthClientId = "client", OAuthClientSecret = "s3cret".ToSensitiveString()
    };

    void SaveConnection()
    {
        var store = Get<IServiceNowIntegrationConfigurationStore>();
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
        project.ExtensionSettings.Add(new ExtensionSettingsValues("servicenow-integration", JObject.FromObject(projectSettings ?? new { ServiceNowChangeControlled = true, ServiceNowConnectionId = "snow-" + suffix })));
        var environment = new DeploymentEnvironmentBase("Environments-" + suffix, "Production");
        environment.ExtensionSettings.Add(new ExtensionSettingsValues("servicenow-integration", JObject.FromObject(new { ServiceNowChangeControlled = true })));
        var release = new Release(("Releases-" + suffix).ToReleaseId(), "1.2.0", project.Id.ToProjectId());
        await Add<Project, string>(project);
        await Add<DeploymentEnvironmentBase, string>(environment);
        await Add<Release, ReleaseId>(release);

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
        var context = await Get<IItsmContextBuilder<ServiceNowContext>>().Create(deployment.Id, None);
        return await Get<IChangeRequestResolver<ServiceNowCreateChangeRequest, ServiceNowContext>>().FindBestChange(context, None);
    }

    async Task<HttpResponseMessage> CheckConnectivity(object request, string? userId = "Users-1")
    {
        var client = server.CreateClient();
        var message = new HttpRequestMessage(HttpMethod.Post, "/api/servicenow-integration/connectivity-test") { Content = JsonContent.Create(request) };
        if (userId != null)
        {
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

        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(request)));
        Assert.Equal("Unable to authenticate with ServiceNow (Unauthorized)", await MessageOf(await CheckConnectivity(request with { UserPassword = "wrong" })));
        Assert.Equal("Connection details missing: UserPassword", await MessageOf(await CheckConnectivity(request with { UserPassword = "" })));
        Assert.Equal(HttpStatusCode.Unauthorized, (await CheckConnectivity(request, userId: "Users-2")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await CheckConnectivity(request, userId: null)).StatusCode);

        // A saved connection is tested with its stored password when the request gives none.
        SaveConnection();
        Assert.Equal("Connection successful", await MessageOf(await CheckConnectivity(new { Id = "snow-" + suffix, request.BaseUrl, request.Username, request.OAuthClientId })));
    }
}
