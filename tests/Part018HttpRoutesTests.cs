/*
 * Posts channels to the space-scoped channels route of the shared test server and checks what
 * happens. A valid post is stored under its project and space. A post with no name is refused with
 * a message, and a post that names a project which is not stored gets a not-found status.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part018HttpRoutesTests(ServerFactory server)
{
    [Fact]
    public async Task AChannelPostedToTheRouteIsStoredForItsProject()
    {
        // The project is added straight to the document store so the route finds an owner for the
        // channel. Its space id matches the space in the URL.
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project("Projects-18", "Web", new SpaceId("Spaces-18")), CancellationToken.None);
        var client = server.CreateClient();

        var response = await client.PostAsJsonAsync("/api/Spaces-18/channels", new { ProjectId = "Projects-18", Name = "Hotfix" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The response body is parsed as JSON, and its Id is used to load the stored channel back
        // from the store.
        var id = JObject.Parse(await response.Content.ReadAsStringAsync())["Id"]!.ToString();
        var channel = await server.Services.GetRequiredService<IDocumentStore<Channel, string>>().GetAsync(id, CancellationToken.None);
        // The tuple compares name, project and space in one assertion. The project and the URL
        // both use Spaces-18, so the checked space holds whichever of the two it comes from.
        Assert.Equal(("Hotfix", "Projects-18", "Spaces-18"), (channel.Name, channel.ProjectId.Value, channel.SpaceId.Value));
    }

    [Fact]
    public async Task AChannelWithoutANameOrForAnUnknownProjectIsRefused()
    {
        var client = server.CreateClient();

        var unnamed = await client.PostAsJsonAsync("/api/Spaces-18/channels", new { ProjectId = "Projects-18" });
        // Projects-404 is never added to any store.
        var unknownProject = await client.PostAsJsonAsync("/api/Spaces-18/channels", new { ProjectId = "Projects-404", Name = "Hotfix" });

        Assert.Equal(HttpStatusCode.BadRequest, unnamed.StatusCode);
        Assert.Contains("Please specify a name for the channel.", await unnamed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, unknownProject.StatusCode);
    }
}
