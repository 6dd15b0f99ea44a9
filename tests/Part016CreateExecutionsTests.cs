/*
 * Drives the HTTP create endpoints for deployments and runbook runs on a server that the whole
 * collection shares. It checks status codes, error texts, and the documents and queued tasks each
 * request leaves behind. Because the store is shared, each seeding helper takes a suffix that goes
 * into ids and names. For example, Seed("u") makes project Projects-16u named Tillu, release
 * Releases-16u at version 1.2.0, and environments Devu and Testu. Assertions therefore filter by
 * those ids instead of expecting an empty store. Git runbook tests build a local repository with
 * two branches under the server's home and point a Git-persisted project at it.
 */
using System.Net;
using System.Net.Http.Json;
using Autofac;
using LibGit2Sharp;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.BuiltInReleaseFeed;
using Octopus.Core.Model.DeploymentFreezes;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.Model.Machines.Endpoints;
using Octopus.Server.Tasks;
using ScriptRunnerStandIn;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Variables;

namespace Octopus.Tests;

/// <summary>
/// One ServerFactory serves the whole collection, so the store keeps the documents that earlier
/// tests added.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part016CreateExecutionsTests(ServerFactory server)
{
    /// <summary>
    /// Adds project Till{n} in Spaces-16 with release 1.2.0, plus two environments: Dev{n} as
    /// Environments-16{n}a and Test{n} as Environments-16{n}b.
    /// </summary>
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
        // The names are given in other letter cases (tillu, devu) and the version as 1.2. The test
        // expects case-insensitive name matching and expects release 1.2.0 to be found from 1.2.
        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ProjectName = "tillu", ReleaseVersion = "1.2", EnvironmentNames = new[] { "devu", "Testu" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!;
        // One entry is expected for each named environment, each with its own deployment and task.
        Assert.Equal(2, created.Count);
        var deployments = server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>();
        var tasks = server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>();
        var environmentIds = new List<string>();
        // The deployment's TaskId must equal the returned task id, and that task must be queued
        // under the name Deploy.
        foreach (var item in created)
        {
            var deployment = await deployments.GetAsync(new DeploymentId(item["DeploymentId"]!.ToString()), CancellationToken.None);
            var task = await tasks.GetAsync(item["ServerTaskId"]!.ToString(), CancellationToken.None);
            Assert.Equal(("Releases-16u", deployment.TaskId, "Deploy", ServerTaskState.Queued), (deployment.ReleaseId.Value, task.Id, task.Name, task.State));
            environmentIds.Add(deployment.EnvironmentId.Value);
        }
        // Order() puts the ids into a fixed order before comparing, so the order of creation does
        // not matter.
        Assert.Equal(new[] { "Environments-16ua", "Environments-16ub" }, environmentIds.Order());
    }

    [Fact]
    public async Task AnUntenantedDeploymentToUnknownEnvironmentsOrWithoutAProjectIsRefused()
    {
        await Seed("x");
        var client = server.CreateClient();

        // Devx exists but Prod and Staging do not. The error names only the missing environments,
        // quoted and separated by commas.
        var unknown = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ProjectName = "Tillx", ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devx", "Prod", "Staging" } });
        // No ProjectName is given, so the request fails before any lookup by name.
        var noProject = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devx" } });

        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("cannot be deployed to environments 'Prod', 'Staging' because the environments are", await unknown.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, noProject.StatusCode);
        Assert.Contains("Please specify the project for the release to deploy.", await noProject.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ATenantedDeploymentOrARunbookRunToAnUnknownEnvironmentIsRefusedWithNothingQueued()
    {
        await SeedRunbook("e");
        var client = server.CreateClient();

        // The tenant list "*" asks for every tenant, yet the missing environment still gives 404.
        var tenanted = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/tenanted/v1",
            new { ProjectName = "Tille", ReleaseVersion = "1.2.0", EnvironmentName = "Prod", Tenants = new[] { "*" } });
        // Deve exists but Prod does not, and the whole request is refused.
        var run = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/create/v1",
            new { ProjectName = "Tille", RunbookName = "Restart", EnvironmentNames = new[] { "Deve", "Prod" } });

        Assert.Equal(HttpStatusCode.NotFound, tenanted.StatusCode);
        Assert.Contains("The environment 'Prod' was not found.", await tenanted.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, run.StatusCode);
        Assert.Contains("The environment 'Prod' was not found.", await run.Content.ReadAsStringAsync());
        // No run exists for this project, which shows that nothing was queued for Deve either.
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().Query(), r => r.ProjectId.Value == "Projects-16e");
    }

    /// <summary>
    /// Adds a tenant linked to one project in the given environments, with a single tag: canonical
    /// id TagSets-16/{tag} and canonical name Region/{tag}. Requests select it by the name form,
    /// for example Region/East.
    /// </summary>
    async Task Tenant(string id, string tag, string project, params string[] environments)
        => await server.Services.GetRequiredService<IDocumentStore<Tenant, string>>().Add(new Tenant(id, id)
        {
            ProjectEnvironments = { [new ProjectId(project)] = environments.Select(e => new DeploymentEnvironmentId(e)).ToList() },
            TenantTags = { new TenantTag(new TagCanonicalId($"TagSets-16/{tag}"), new TagCanonicalName($"Region/{tag}")) }
        }, CancellationToken.None);

    /// <summary>
    /// Loads the tenant, sets IsDisabled and writes it back through Update.
    /// </summary>
    async Task Disable(string tenantId)
    {
        var tenants = server.Services.GetRequiredService<IDocumentStore<Tenant, string>>();
        var tenant = await tenants.GetAsync(tenantId, CancellationToken.None);
        tenant.IsDisabled = true;
        await tenants.Update(tenant, CancellationToken.None);
    }

    [Fact]
    public async Task ATenantedDeploymentByTagGoesToTheTaggedTenantsThatCanDeployToTheEnvironment()
    {
        await Seed("t");
        // Tenants-16east carries tag East and is linked to Devt. West is linked to Devt but
        // carries another tag. EastTestOnly carries East but is linked only to Testt. Only the
        // first fits both the tag and the environment.
        await Tenant("Tenants-16east", "East", "Projects-16t", "Environments-16ta");
        await Tenant("Tenants-16west", "West", "Projects-16t", "Environments-16ta");
        await Tenant("Tenants-16eastTestOnly", "East", "Projects-16t", "Environments-16tb");

        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/deployments/create/tenanted/v1",
            new { ProjectName = "Tillt", ReleaseVersion = "1.2.0", EnvironmentName = "Devt", TenantTags = new[] { "Region/East" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!;
        // Assert.Single checks that exactly one deployment was created.
        var deployment = await server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>().GetAsync(new DeploymentId(Assert.Single(created)["DeploymentId"]!.ToString()), CancellationToken.None);
        Assert.Equal(("Tenants-16east", "Environments-16ta"), (deployment.TenantId?.Value, deployment.EnvironmentId.Value));
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, CancellationToken.None);
        // The tenant id also reaches the task as its TenantId argument.
        Assert.Equal("Tenants-16east", task.Arguments["TenantId"]!.ToString());
    }

    [Fact]
    public async Task ATenantedDeploymentWhoseTagsMatchOnlyDisabledTenantsIsRefused()
    {
        await Seed("z");
        // The only tenant with this tag is disabled right after it is added.
        await Tenant("Tenants-16z", "Dormant", "Projects-16z", "Environments-16za");
        await Disable("Tenants-16z");

        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/deployments/create/tenanted/v1",
            new { ProjectName = "Tillz", ReleaseVersion = "1.2.0", EnvironmentName = "Devz", TenantTags = new[] { "Region/Dormant" } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // With no enabled tenant left, a tenanted deployment is refused with 400 and none is
        // stored.
        Assert.Contains("No tenants are available to be deployed for release '1.2.0'", await response.Content.ReadAsStringAsync());
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>().Query(), d => d.ProjectId.Value == "Projects-16z");
    }

    [Fact]
    public async Task ADeploymentFindsTheProjectInTheRoutesSpaceOnly()
    {
        // Both spaces get a project named Twin with release 1.0.0, so only the route's space can
        // tell them apart.
        foreach (var space in new[] { "A", "B" })
        {
            await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project($"Projects-16twin{space}", "Twin", new SpaceId($"Spaces-16{space}")), CancellationToken.None);
            await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().Add(new Release(new ReleaseId($"Releases-16twin{space}"), "1.0.0", new ProjectId($"Projects-16twin{space}")), CancellationToken.None);
        }
        // One environment, Devtwin, is added and both requests use it.
        await server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(new DeploymentEnvironmentBase("Environments-16twin", "Devtwin"), CancellationToken.None);
        var client = server.CreateClient();
        var request = new { ProjectName = "Twin", ReleaseVersion = "1.0.0", EnvironmentNames = new[] { "Devtwin" } };

        // A space that holds no Twin project gives 404, even though the name exists elsewhere.
        var elsewhere = await client.PostAsJsonAsync("/api/Spaces-999/deployments/create/untenanted/v1", request);
        var response = await client.PostAsJsonAsync("/api/Spaces-16B/deployments/create/untenanted/v1", request);

        Assert.Equal(HttpStatusCode.NotFound, elsewhere.StatusCode);
        Assert.Contains("The project 'Twin' was not found.", await elsewhere.Content.ReadAsStringAsync());
        var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!);
        var deployment = await server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>().GetAsync(new DeploymentId(created["DeploymentId"]!.ToString()), CancellationToken.None);
        // The release and the space are those of the B project, so the route's space picked it.
        Assert.Equal(("Releases-16twinB", "Spaces-16B"), (deployment.ReleaseId.Value, deployment.SpaceId.Value));
    }

    [Fact]
    public async Task ADeploymentToNamedMachinesInAFreezeTakesTheirIdsTheVariablesAgainAndRecordsTheOverride()
    {
        await Seed("m");
        var machines = server.Services.GetRequiredService<IDocumentStore<DeploymentTarget, string>>();
        // Two targets in Spaces-16, plus one in Spaces-17 that reuses the name db16m and must not
        // be picked up.
        await machines.Add(new DeploymentTarget("Machines-16mweb", new SpaceId("Spaces-16"), "web16m"), CancellationToken.None);
        await machines.Add(new DeploymentTarget("Machines-16mdb", new SpaceId("Spaces-16"), "db16m"), CancellationToken.None);
        await machines.Add(new DeploymentTarget("Machines-17mdb", new SpaceId("Spaces-17"), "db16m"), CancellationToken.None);
        // The project's variable set holds a single Greeting variable, which the snapshot is
        // expected to copy.
        var variables = ProjectVariables.CreateForDatabase(new SpaceId("Spaces-16"), new ProjectId("Projects-16m"), null);
        variables.AddOrReplaceVariable("Greeting", "Hello");
        await server.Services.GetRequiredService<IDocumentStore<VariableSet, VariableSetIdentifier>>().Add(variables, CancellationToken.None);
        // A freeze named "Year end 16m". The request below names it in lowercase.
        await server.Services.GetRequiredService<IDocumentStore<DeploymentFreeze, string>>().Add(new DeploymentFreeze("DeploymentFreezes-16m", "Year end 16m"), CancellationToken.None);

        // WEB16M matches web16m regardless of case. The excluded name "gone" has no target and is
        // not refused, unlike a missing specific machine. UpdateVariableSnapshot makes the release
        // take the project variables again.
        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1", new
        {
            ProjectName = "Tillm", ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devm" }, SpecificMachineNames = new[] { "WEB16M" }, ExcludedMachineNames = new[] { "db16m", "gone" },
            UpdateVariableSnapshot = true, DeploymentFreezeNames = new[] { "year end 16m" }, DeploymentFreezeOverrideReason = "Hotfix"
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!);
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(created["ServerTaskId"]!.ToString(), CancellationToken.None);
        // Names resolve to ids within Spaces-16 only, so db16m maps to Machines-16mdb and not to
        // Machines-17mdb.
        Assert.Equal(("Machines-16mweb", "Machines-16mdb"), (Assert.Single(task.Arguments["SpecificMachineIds"]!).ToString(), Assert.Single(task.Arguments["ExcludedMachineIds"]!).ToString()));
        var release = await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().GetAsync(new ReleaseId("Releases-16m"), CancellationToken.None);
        // The release now holds a snapshot id. That snapshot is frozen and holds the single
        // Greeting value.
        var snapshot = await server.Services.GetRequiredService<IDocumentStore<VariableSet, VariableSetIdentifier>>().GetAsync(new VariableSetDatabaseId(release.ProjectVariableSetSnapshotId!), CancellationToken.None);
        Assert.Equal((true, "Hello"), (snapshot.IsFrozen, Assert.Single(snapshot.Variables).Value));
        // The override is stored against the new deployment, with the given reason and the id of
        // the freeze it matched.
        var recorded = Assert.Single(server.Services.GetRequiredService<IDocumentStore<DeploymentFreezeOverride, string>>().Query(), o => o.DeploymentId.Value == created["DeploymentId"]!.ToString());
        Assert.Equal(("Hotfix", "DeploymentFreezes-16m"), (recorded.Reason, Assert.Single(recorded.DeploymentFreezeIds).Value));
    }

    [Fact]
    public async Task ARunForAnUnknownTenantAGitRunWithAFeedNotInTheStoreAndMachinesOfAnotherSpaceAreRefused()
    {
        await SeedRunbook("n");
        // Git project f uses a package from Feeds-16none, and no such feed is ever added.
        await SeedGitProject("f", "Acme.Web", "Feeds-16none");
        // The only target named web16n belongs to Spaces-17, so a request from Spaces-16 must not
        // find it.
        await server.Services.GetRequiredService<IDocumentStore<DeploymentTarget, string>>().Add(new DeploymentTarget("Machines-17n", new SpaceId("Spaces-17"), "web16n"), CancellationToken.None);
        var client = server.CreateClient();

        // The name Nobody matches no tenant, which gives 404.
        var tenant = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/create/v1",
            new { ProjectName = "Tilln", RunbookName = "Restart", EnvironmentNames = new[] { "Devn" }, Tenants = new[] { "Nobody" } });
        var feed = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
            new { ProjectName = "Tillf", RunbookName = "Restart", EnvironmentNames = new[] { "Devf" }, GitRef = "main" });
        // The missing specific machine gives 400, with the unmatched names listed after a colon.
        var machine = await client.PostAsJsonAsync("/api/Spaces-16/deployments/create/untenanted/v1",
            new { ProjectName = "Tilln", ReleaseVersion = "1.2.0", EnvironmentNames = new[] { "Devn" }, SpecificMachineNames = new[] { "web16n" } });

        Assert.Equal(HttpStatusCode.NotFound, tenant.StatusCode);
        Assert.Contains("The tenant 'Nobody' was not found.", await tenant.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, feed.StatusCode);
        Assert.Contains("Could not find a feed with ID Feeds-16none", await feed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, machine.StatusCode);
        Assert.Contains("The following specific machines could not be found: web16n", await machine.Content.ReadAsStringAsync());
        // No run exists for either project, and no deployment for project n.
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().Query(), r => r.ProjectId.Value is "Projects-16n" or "Projects-16f");
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<Deployment, DeploymentId>>().Query(), d => d.ProjectId.Value == "Projects-16n");
    }

    /// <summary>
    /// Adds, on top of Seed, snapshot RunbookSnapshots-16{n} and a runbook named Restart whose
    /// published snapshot is that one.
    /// </summary>
    async Task SeedRunbook(string n)
    {
        await Seed(n);
        await server.Services.GetRequiredService<IDocumentStore<RunbookSnapshot, string>>().Add(new RunbookSnapshot($"RunbookSnapshots-16{n}", new SpaceId("Spaces-16"), new ProjectId($"Projects-16{n}"), "Snapshot 1"), CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<Runbook, RunbookIdentifier>>().Add(new Runbook($"Runbooks-16{n}", new SpaceId("Spaces-16"), new ProjectId($"Projects-16{n}"), "Restart") { PublishedRunbookSnapshotId = $"RunbookSnapshots-16{n}" }, CancellationToken.None);
    }

    [Fact]
    public async Task ARunbookRunForATenantRunsThePublishedSnapshotInTheEnvironmentsTheTenantIsConnectedTo()
    {
        await SeedRunbook("r");
        // The tenant is linked only to Devr.
        await Tenant("Tenants-16r", "North", "Projects-16r", "Environments-16ra");

        // The request asks for both Devr and Testr with the runbook name in lowercase. Only Devr
        // is linked to the tenant, so a single run is expected.
        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/runbook-runs/create/v1",
            new { ProjectName = "Tillr", RunbookName = "restart", EnvironmentNames = new[] { "Devr", "Testr" }, Tenants = new[] { "Tenants-16r" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["RunbookRunServerTasks"]!);
        var run = await server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().GetAsync(created["RunbookRunId"]!.ToString(), CancellationToken.None);
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(created["ServerTaskId"]!.ToString(), CancellationToken.None);
        // The run takes the published snapshot, the tenant's linked environment and the runbook's
        // id.
        Assert.Equal(("RunbookSnapshots-16r", "Environments-16ra", "Tenants-16r", "Runbooks-16r"), (run.RunbookSnapshotId, run.EnvironmentId.Value, run.TenantId?.Value, run.RunbookId));
        // The task is named RunbookRun and carries the run's id as an argument.
        Assert.Equal(("RunbookRun", run.TaskId, run.Id), (task.Name, task.Id, task.Arguments["RunbookRunId"]!.ToString()));
    }

    [Fact]
    public async Task ARunbookRunForADisabledTenantByNameOrByTagQueuesNoRun()
    {
        await SeedRunbook("d");
        await Tenant("Tenants-16d", "Asleep", "Projects-16d", "Environments-16da");
        await Disable("Tenants-16d");
        var client = server.CreateClient();

        var byName = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/create/v1",
            new { ProjectName = "Tilld", RunbookName = "Restart", EnvironmentNames = new[] { "Devd" }, Tenants = new[] { "Tenants-16d" } });
        var byTag = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/create/v1",
            new { ProjectName = "Tilld", RunbookName = "Restart", EnvironmentNames = new[] { "Devd" }, TenantTags = new[] { "Region/Asleep" } });

        // Both requests return 200 yet queue nothing for the disabled tenant, whereas the tenanted
        // deployment in the same case is refused with 400.
        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (byName.StatusCode, byTag.StatusCode));
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().Query(), r => r.ProjectId.Value == "Projects-16d");
    }

    [Fact]
    public async Task AGitRunbookRunOnAProjectWhoseRunbooksAreNotInGitIsRefused()
    {
        // This project is not Git-persisted, so the git create endpoint refuses it.
        await SeedRunbook("g");

        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
            new { ProjectName = "Tillg", RunbookName = "Restart", EnvironmentNames = new[] { "Devg" }, GitRef = "refs/heads/main" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("for project 'Tillg' that does not have Runbooks in Git", await response.Content.ReadAsStringAsync());
        Assert.DoesNotContain(server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().Query(), r => r.ProjectId.Value == "Projects-16g");
    }

    /// <summary>
    /// A project whose runbooks are in a repository made here: on main, runbook Restart with a script
    /// step using the package and a Git dependency; on feature/k8s, Restart as a kubectl script on the
    /// targets tagged k8s.
    /// </summary>
    async Task SeedGitProject(string n, string packageId, string feedId)
    {
        // The repository is created under the server's home directory as origin-16{n}.
        var path = Path.Combine(server.HomeDirectory, "origin-16" + n);
        Repository.Init(path);
        using var repo = new Repository(path);
        // Writes .octopus/runbooks/restart.json with the given steps and stages everything. It
        // then commits on the current HEAD and forces the named ref onto that commit, so the
        // second branch's commit follows the first.
        void Commit(string branch, string steps)
        {
            Directory.CreateDirectory(Path.Combine(path, ".octopus", "runbooks"));
            File.WriteAllText(Path.Combine(path, ".octopus", "runbooks", "restart.json"), $$"""{"Name":"Restart","Steps":[{{steps}}]}""");
            Commands.Stage(repo, "*");
            var signature = new Signature("Tester", "tester@example.com", DateTimeOffset.UtcNow);
            // The branch name is used as the commit message. The last argument lets the ref be set
            // even if it already exists.
            repo.Refs.Add("refs/heads/" + branch, repo.Commit(branch, signature, signature).Id, true);
        }
        // On main, step Deploy has the script action "Deploy web", one package from the given feed
        // and one Git dependency whose default branch is main.
        Commit("main", $$"""{"Name":"Deploy","Actions":[{"Name":"Deploy web","ActionType":"Octopus.Script","Packages":[{"PackageId":"{{packageId}}","FeedId":"{{feedId}}"}],"GitDependencies":[{"RepositoryUri":"https://git.example/acme.git","DefaultBranch":"main"}]}]}""");
        // On feature/k8s, step "Restart pods" targets role k8s with a kubectl script action.
        Commit("feature/k8s", """{"Name":"Restart pods","Properties":{"Octopus.Action.TargetRoles":"k8s"},"Actions":[{"Name":"Restart pods","ActionType":"Octopus.KubernetesRunScript","Properties":{"Octopus.Action.Script.ScriptBody":"kubectl rollout restart deployment/web"}}]}""");

        // The environment id has no letter suffix here, unlike the environments Seed creates.
        await server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(new DeploymentEnvironmentBase($"Environments-16{n}", $"Dev{n}"), CancellationToken.None);
        // The project uses the repository path as its Git URL and is marked as keeping runbooks in
        // Git, which the git create endpoint checks.
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(new Project($"Projects-16{n}", $"Till{n}", new SpaceId("Spaces-16"))
        {
            PersistenceSettings = new GitPersistenceSettings { Url = path, ConversionState = new() { RunbooksAreInGit = true } }
        }, CancellationToken.None);
    }

    [Fact]
    public async Task AGitRunbookRunTakesTheRunbookAtItsRefAndItsTaskRunsThroughTheStepRunner()
    {
        await SeedGitProject("k", "Acme.Web", "feeds-builtin");
        // A Kubernetes target in Devk with role k8s, matching the branch step's target role.
        var target = new DeploymentTarget("Machines-16k", new SpaceId("Spaces-16"), "cluster-16k");
        target.ChangeEndpoint(new KubernetesTentacleEndpoint(null));
        target.ChangeEnvironmentIds([new DeploymentEnvironmentId("Environments-16k")]);
        target.Roles.Add("k8s");
        await server.Services.GetRequiredService<IDocumentStore<DeploymentTarget, string>>().Add(target, CancellationToken.None);

        // Creates a Git run at the given ref, then follows the run to its snapshot and the frozen
        // runbook process to return the name of the first step.
        async Task<(RunbookRun Run, string FirstStep)> Run(string gitRef)
        {
            var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
                new { ProjectName = "Tillk", RunbookName = "Restart", EnvironmentNames = new[] { "Devk" }, GitRef = gitRef, PackageVersion = "1.0.0" });
            var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["RunbookRunServerTasks"]!);
            var run = await server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>().GetAsync(created["RunbookRunId"]!.ToString(), CancellationToken.None);
            var snapshot = await server.Services.GetRequiredService<IDocumentStore<RunbookSnapshot, string>>().GetAsync(run.RunbookSnapshotId, CancellationToken.None);
            var process = await server.Services.GetRequiredService<IDocumentStore<RunbookProcess, RunbookProcessIdentifier>>().GetAsync(snapshot.FrozenRunbookProcessId!, CancellationToken.None);
            return (run, process.Steps[0].Name);
        }
        // Both short and full ref forms are used: main and refs/heads/feature/k8s.
        var atMain = await Run("main");
        var atBranch = await Run("refs/heads/feature/k8s");
        // A scope with its own task queue. RunPass takes one pass over the queued tasks so that
        // the branch run actually executes.
        await using var scope = server.BeginScopeWithOwnTaskQueue();
        await scope.Resolve<ServerTaskQueue>().RunPass(CancellationToken.None);

        // Each ref yields its own runbook: Deploy at main, and Restart pods on the branch.
        Assert.Equal(("Deploy", "Restart pods"), (atMain.FirstStep, atBranch.FirstStep));
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(atBranch.Run.TaskId, CancellationToken.None);
        // If the task did not succeed, its error message is shown as the failure text.
        Assert.True(task.State == ServerTaskState.Success, task.ErrorMessage);
        // Exactly one script sent for this task must have gone to cluster-16k, the target tagged
        // k8s.
        Assert.Equal("cluster-16k", Assert.Single(server.Services.GetRequiredService<ScriptRunner>().Sent, s => s.TaskId == task.Id).TargetName);
    }

    [Fact]
    public async Task AGitRunbookRunAtABranchQueuesItsTaskWithTheSelectedPackagesAndGitRefsAndAnUnknownRefIsRefused()
    {
        await SeedGitProject("v", "Acme.Web", "feeds-builtin");
        var client = server.CreateClient();
        var runs = server.Services.GetRequiredService<IDocumentStore<RunbookRun, string>>();

        // The unknown ref gives 404, and no run is stored.
        var unknown = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
            new { ProjectName = "Tillv", RunbookName = "Restart", EnvironmentNames = new[] { "Devv" }, GitRef = "feature/none" });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Contains("The Git ref 'feature/none' was not found", await unknown.Content.ReadAsStringAsync());
        Assert.DoesNotContain(runs.Query(), r => r.ProjectId.Value == "Projects-16v");

        // Each GitResources entry has the form "action name:git ref". PackageVersion fixes the
        // package version.
        var response = await client.PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
            new { ProjectName = "Tillv", RunbookName = "restart", EnvironmentNames = new[] { "Devv" }, GitRef = "main", PackageVersion = "1.4.0", GitResources = new[] { "Deploy web:release/1.4" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["RunbookRunServerTasks"]!);
        var run = await runs.GetAsync(created["RunbookRunId"]!.ToString(), CancellationToken.None);
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(created["ServerTaskId"]!.ToString(), CancellationToken.None);
        var snapshot = await server.Services.GetRequiredService<IDocumentStore<RunbookSnapshot, string>>().GetAsync(run.RunbookSnapshotId, CancellationToken.None);
        // RunbookId holds the name in the case it was requested, and the snapshot records the ref
        // main.
        Assert.Equal(("restart", "Environments-16v", "main", "RunbookRun", ServerTaskState.Queued), (run.RunbookId, run.EnvironmentId.Value, snapshot.GitRef, task.Name, task.State));
        // The selected package is keyed by the action name, "Deploy web", and carries the
        // requested version 1.4.0.
        Assert.Equal(("Deploy web", "1.4.0"), (task.Arguments["SelectedPackages"]![0]!["ActionName"]!.ToString(), task.Arguments["SelectedPackages"]![0]!["Version"]!.ToString()));
        Assert.Equal("release/1.4", task.Arguments["SelectedGitResources"]![0]!["GitReferenceResource"]!["GitRef"]!.ToString());
    }

    [Fact]
    public async Task AGitRunbookRunTakesTheLatestVersionFromTheFeedOfAPackageWhoseVersionIsNotGiven()
    {
        // A built-in releases feed in Spaces-16 with the id Feeds-16w.
        await server.Services.GetRequiredService<IDocumentStore<Feed, string>>().Add(BuiltInReleaseRepository.FeedConfiguration(new SpaceId("Spaces-16"), new FeedId("Feeds-16w")), CancellationToken.None);
        var releases = server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>();
        // Three releases of Projects-16child: 1.9.0, 1.10.0 and 1.10.0-beta. The expected pick is
        // 1.10.0, so versions compare by number (10 beats 9) and the prerelease is passed over.
        foreach (var version in new[] { "1.9.0", "1.10.0", "1.10.0-beta" })
            await releases.Add(new Release(new ReleaseId($"Releases-16w-{version}"), version, new ProjectId("Projects-16child")), CancellationToken.None);
        // The Git project's package is Projects-16child, taken from feed Feeds-16w.
        await SeedGitProject("w", "Projects-16child", "Feeds-16w");

        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-16/runbook-runs/git/create/v1",
            new { ProjectName = "Tillw", RunbookName = "Restart", EnvironmentNames = new[] { "Devw" }, GitRef = "refs/heads/main" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var created = Assert.Single((JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["RunbookRunServerTasks"]!);
        var task = await server.Services.GetRequiredService<IDocumentStore<ServerTask, string>>().GetAsync(created["ServerTaskId"]!.ToString(), CancellationToken.None);
        // No PackageVersion was given, so the latest version in the feed is used.
        Assert.Equal("1.10.0", task.Arguments["SelectedPackages"]![0]!["Version"]!.ToString());
        // The Git dependency falls back to its default branch, main.
        Assert.Equal("main", task.Arguments["SelectedGitResources"]![0]!["GitReferenceResource"]!["GitRef"]!.ToString());
    }
}
