using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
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

        var created = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "shop", ChannelName = "Beta", ReleaseVersion = "1.0.0" });
        var again = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ReleaseVersion = "1.0.0" });
        var ignored = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ReleaseVersion = "1.0.0", IgnoreIfAlreadyExists = true });

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var id = JObject.Parse(await created.Content.ReadAsStringAsync())["ReleaseId"]!.ToString();
        var release = await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().GetAsync(new ReleaseId(id), CancellationToken.None);
        Assert.Equal(("1.0.0", "Projects-7", "Channels-7b"), (release.Version, release.ProjectId.Value, release.ChannelId?.Value));
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Contains("already exists", await again.Content.ReadAsStringAsync());
        Assert.Equal(id, JObject.Parse(await ignored.Content.ReadAsStringAsync())["ReleaseId"]!.ToString());
    }

    [Fact]
    public async Task AReleaseWithoutAProjectOrOfAnUnknownChannelIsRefused()
    {
        var client = server.CreateClient();

        var noProject = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ReleaseVersion = "2.0.0" });
        var unknownChannel = await client.PostAsJsonAsync("/api/Spaces-7/releases/create/v1", new { ProjectName = "Shop", ChannelName = "Nightly", ReleaseVersion = "2.0.0" });

        Assert.Equal(HttpStatusCode.BadRequest, noProject.StatusCode);
        Assert.Contains("Please specify the project to create the release for.", await noProject.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, unknownChannel.StatusCode);
    }
}
