/*
 * Drives the release and deployment creation endpoints over HTTP against documents added straight
 * to the server's stores in Spaces-7. The tests cover a release in a named channel, a duplicate
 * version refused unless IgnoreIfAlreadyExists is set, the default channel, a process snapshot,
 * per-action package versions and the deployment of that release. Refusals are checked when no
 * project is given or the channel is unknown. Ids differ per test ("Projects-7", "Projects-7k") so
 * documents don't collide on the shared server.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part007CreateReleasesTests(ServerFactory server)
{
    [Fact]
    public async Task AReleaseIsCreatedInTheNamedChannelAndAVersionTakenTwiceIsRefusedUnlessIgnored()
    {
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project("Projects-7", "Shop", new SpaceId("Spaces-7")), CancellationToken.None);
        var channels = server.Services.GetRequiredService<IDocumentStore<Channel, string>>();
        await channels.Add(new Channel("Channels-7a", "Default", new ProjectId("Projects-7"), new SpaceId("Spaces-7")), CancellationToken.None);
        await channels.Add(new Channel("Channels-7b", "Beta", new ProjectId("Projects-7"), new SpaceId("Spaces-7")), CancellationToken.None);
        var client = server.CreateClient();

        // The lower-case "shop" still finds the project named "Shop", as the stored release's
        // project id shows, so names match regardless of case.
        var created = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "shop", ChannelName = "Beta", ReleaseVersion = "1.0.0" });
        // This request names no channel, but version 1.0.0 already exists for the project, so it
        // is refused with "already exists".
        var again = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ReleaseVersion = "1.0.0" });
        // With IgnoreIfAlreadyExists the same request succeeds and returns the existing release's
        // id, as the assertion on this response checks.
        var ignored = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ReleaseVersion = "1.0.0", IgnoreIfAlreadyExists = true });

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var id = JObject.Parse(await created.Content.ReadAsStringAsync())["ReleaseId"]!.ToString();
        var release = await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().GetAsync(new ReleaseId(id), CancellationToken.None);
        // The three values are compared as one tuple, so a failure shows all of them.
        Assert.Equal(("1.0.0", "Projects-7", "Channels-7b"), (release.Version, release.ProjectId.Value, release.ChannelId?.Value));
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Contains("already exists", await again.Content.ReadAsStringAsync());
        Assert.Equal(id, JObject.Parse(await ignored.Content.ReadAsStringAsync())["ReleaseId"]!.ToString());
    }

    [Fact]
    public async Task AReleaseTakesItsProjectsSpaceDefaultChannelAProcessSnapshotAndThePackageVersionsAskedForThatItsDeploymentRuns()
    {
        var projectId = new ProjectId("Projects-7k");
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project(projectId.Value, "Kiosk", new SpaceId("Spaces-7")), CancellationToken.None);
        var channels = server.Services.GetRequiredService<IDocumentStore<Channel, string>>();
        foreach (var name in new[] { "Beta", "Nightly", "Hotfix" })
            await channels.Add(new Channel($"Channels-7k{name}", name, projectId, new SpaceId("Spaces-7")), CancellationToken.None);
        // The default channel is added after Beta, Nightly and Hotfix. The release below names no
        // channel and must land in this one.
        await channels.Add(Channel.DefaultChannel(new SpaceId("Spaces-7"), projectId, new ChannelId("Channels-7kDefault")), CancellationToken.None);
        var processes = server.Services.GetRequiredService<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>();
        // The id from GetIdStringForOwner marks the project's own process, which the release must
        // snapshot rather than reference.
        await processes.Add(new DeploymentProcess(DeploymentProcess.GetIdStringForOwner(projectId), new SpaceId("Spaces-7"), projectId)
        {
            Steps =
            {
                new DeploymentStep { Name = "Deploy", Actions =
                {
                    new DeploymentAction { Name = "Web", ActionType = "Octopus.Script", Packages = { new PackageReference { PackageId = "Acme.Web" } } },
                    new DeploymentAction { Name = "Db", ActionType = "Octopus.Script", Packages = { new PackageReference { PackageId = "Acme.Db" }, new PackageReference { Name = "tools", PackageId = "Acme.Tools" } } }
                } }
            }
        }, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(new DeploymentEnvironmentBase("Environments-7k", "Dev7k"), CancellationToken.None);
        var client = server.CreateClient();

        // PackageVersion 3.0.0 applies to every package not named. "Web:3.0.1" sets the package of
        // action Web. "Acme.Tools:tools:0.9.0" sets the reference named tools with package id
        // Acme.Tools. The result is Web 3.0.1, Acme.Db 3.0.0 and tools 0.9.0.
        var created = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1",
            new { ProjectName = "Kiosk", ReleaseVersion = "3.0.0", PackageVersion = "3.0.0", Packages = new[] { "Web:3.0.1", "Acme.Tools:tools:0.9.0" } });
        // Environments are chosen by name. The response's DeploymentServerTasks must hold exactly
        // one entry, whose DeploymentId is read below.
        var deployed = await client.PostAsJsonAsync("/api/Spaces-7/deployments/create/untenanted/v1", new { ProjectName = "Kiosk", ReleaseVersion = "3.0.0", EnvironmentNames = new[] { "Dev7k" } });

        var release = await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().GetAsync(new ReleaseId(JObject.Parse(await created.Content.ReadAsStringAsync())["ReleaseId"]!.ToString()), CancellationToken.None);
        Assert.Equal(("Spaces-7", "Channels-7kDefault"), (release.SpaceId.Value, release.ChannelId?.Value));
        // The snapshot is a separate process document with its own id, frozen, holding both
        // actions in order.
        var snapshot = await processes.GetAsync(release.ProjectDeploymentProcessSnapshotId!, CancellationToken.None);
        Assert.NotEqual(DeploymentProcess.GetIdStringForOwner(projectId), snapshot.Id.Value);
        Assert.Equal((true, "Web, Db"), (snapshot.IsFrozen, string.Join(", ", snapshot.AllActions.Select(a => a.Name))));
        // Each entry reads action/reference name/version. References without a name leave the
        // middle part empty.
        Assert.Equal(new[] { "Web//3.0.1", "Db//3.0.0", "Db/tools/0.9.0" }, release.SelectedPackages.Select(p => $"{p.ActionName}/{p.PackageReferenceName}/{p.Version}"));
        var deployment = await server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>().GetAsync(
            new DeploymentId(Assert.Single((JArray)JObject.Parse(await deployed.Content.ReadAsStringAsync())["DeploymentServerTasks"]!)["DeploymentId"]!.ToString()), CancellationToken.None);
        // The deployment runs the release's snapshot, not the project's own process.
        Assert.Equal(snapshot.Id.Value, deployment.DeploymentProcessId);
    }

    [Fact]
    public async Task AReleaseWithoutAProjectOrOfAnUnknownChannelIsRefused()
    {
        var client = server.CreateClient();

        var noProject = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ReleaseVersion = "2.0.0" });
        // Nightly is only ever added as a channel of Kiosk, never of Shop, and the request answers
        // 404.
        var unknownChannel = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ChannelName = "Nightly", ReleaseVersion = "2.0.0" });

        Assert.Equal(HttpStatusCode.BadRequest, noProject.StatusCode);
        Assert.Contains("Please specify the project to create the release for.", await noProject.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, unknownChannel.StatusCode);
    }
}
