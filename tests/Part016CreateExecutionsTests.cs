using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part016CreateExecutionsTests(ServerFactory server)
{
    async Task Seed(string n)
    {
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project($"Projects-16{n}", $"Till{n}", new SpaceId("Spaces-16")), CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().Add(new Release(new ReleaseId($"Releases-16{n}"), "1.2.0", new ProjectId($"Projects-16{n}")), CancellationToken.None);
        var environments = server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>();
        await environments.Add(new DeploymentEnvironmentBase($"Environments-16{n}a", $"Dev{n}"), CancellationToken.None);
        await environments.Add(new DeploymentEnvironmentBase($"Environments-16{n}b", $"Test{n}"), CancellationToken.None);
    }

    [Fact]
    public async Task AnUntenantedDeploymentGoesToEachEnvironmentNamedWithItsQueuedTask()
    {
        await Seed("u");
        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ProjectName = "tillu", ReleaseVersion = "1.2", EnvironmentNames = new[] { "devu", "Testu" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!;
        Assert.Equal(2, created.Count);
        var deployments = server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>();
        var tasks = server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>();
        var environmentIds = new List<string>();
        foreach (var item in created)
        {
            var deployment = await deployments.GetAsync(new DeploymentId(item["DeploymentId"]!.ToString()), CancellationToken.None);
            var task = await tasks.GetAsync(item["ServerTaskId"]!.ToString(), CancellationToken.None);
            Assert.Equal(("Releases-16u", deployment.TaskId, "Deploy", ServerTaskState.Queued), (deployment.ReleaseId.Value, task.Id, task.Name, task.State));
            environmentIds.Add(deployment.EnvironmentId.Value);
        }
        Assert.Equal(new[] { "Environments-16ua", "Environments-16ub" }, environmentIds.Order());
    }

    [Fact]
    public async Task AnUntenantedDeploymentToUnknownEnvironmentsOrWithoutAProjectIsRefused()
    {
        await Seed("x");
        var client = server.CreateClient();

        var unknown = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ProjectName = "Tillx", ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devx", "Prod", "Staging" } });
        var noProject = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devx" } });

        Assert.Contains("cannot be deployed to environments 'Prod', 'Staging' because the environments are", await unknown.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, noProject.StatusCode);
        Assert.Contains("Please specify the project for the release to deploy.", await noProject.Content.ReadAsStringAsync());
    }
}
