/*
 * Exercises the migrator's export and import verbs end to end. Most tests start in-process servers
 * through Start, each with its own home folder under a temporary root for this test instance. They
 * seed documents through the server's document stores, call MigratorCommands.Run with a
 * command-line array, and then check three things: the exit code (0 for success, 1 for a refusal),
 * the files on disk and the destination store. Every server started is kept in a list so that
 * Dispose can shut them down before it deletes the root. One test drives the importers and the
 * identity map directly, with no server at all.
 */
using Octopus.Server.MessageContracts.Features.Teams;
using Octopus.Core.Model.Users;
using Autofac;
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Configuration;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.Machines.Workers;
using Octopus.Core.Model.WorkerPools;
using Octopus.Server.MessageContracts.Features.WorkerPools;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Migrator.Core.DocumentImporters;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Diagnostics;
using Newtonsoft.Json;
using Octopus.Core.Persistence;
using Octopus.Core.Security.MasterKey;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.Migrator;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.Tests;

/// <summary>
/// The migrator's export and import verbs (part 011), run on the start's command line against
/// servers of their own, each with an empty store and its own home folder.
/// </summary>
public class Part011MigratorTests : IDisposable
{
    /// <summary>
    /// Shared export password. The prepared BillingExport folder is imported with this same value,
    /// and an import given any other password is expected to fail with exit code 1.
    /// </summary>
    const string Password = "Migrat0r-Secret";
    static readonly CancellationToken None = CancellationToken.None;
    static readonly SpaceId Space = new("Spaces-1");
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own Guid-suffixed tree,
    /// which Dispose deletes recursively.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "p011-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Start adds every factory here so that Dispose can release it. A test that disposes a server
    /// early must also remove it from this list, as the home-reuse test does.
    /// </summary>
    readonly List<IDisposable> servers = [];

    /// <summary>
    /// Home folders and export folders are siblings under root. For example, Folder("export") is
    /// root/export.
    /// </summary>
    string Folder(string name) => Path.Combine(root, name);

    IServiceProvider NewServer(string home) => Start(home).Services;

    /// <summary>
    /// Creates the folder before the factory is configured, then uses it as the content root. Two
    /// calls with the same name share a home, which lets a later start read back what an earlier
    /// one wrote.
    /// </summary>
    WebApplicationFactory<Program> Start(string home)
    {
        Directory.CreateDirectory(Folder(home));
        var factory = new ServerFactory().WithWebHostBuilder(b => b.UseContentRoot(Folder(home)));
        servers.Add(factory);
        return factory;
    }

    /// <summary>
    /// Resolves through the Autofac ILifetimeScope that the provider exposes, so stores,
    /// IOctopusPaths and InMemoryDocumentStorage come from that container. Resolve throws if T is
    /// not registered.
    /// </summary>
    static T Store<T>(IServiceProvider services) where T : notnull => services.GetRequiredService<ILifetimeScope>().Resolve<T>();

    /// <summary>A project with its variable set and a deployment process whose one step runs an inline script.</summary>
    static async Task AddProject(IServiceProvider services, string id, string name)
    {
        var projectId = new ProjectId(id);
        // The variable set id is set by hand to "variableset-" followed by the project id, for
        // example variableset-Projects-1.
        await Store<IDocumentStore<Project, string>>(services).Add(new Project(id, name, Space) { VariableSetId = "variableset-" + id }, None);
        var variables = ProjectVariables.CreateForDatabase(Space, projectId, null);
        variables.AddOrReplaceVariable("Greeting", "Hello from " + name);
        // Marked sensitive. The export test expects this value to be absent from the exported
        // JSON, and the import test expects it back in full after importing with the same
        // password.
        variables.AddOrReplaceVariable("ApiKey", "s3cret-of-" + name, isSensitive: true);
        await Store<IDocumentStore<VariableSet, VariableSetIdentifier>>(services).Add(variables, None);
        var action = new DeploymentAction { Name = "Run", ActionType = "Octopus.Script" };
        // The inline script body. Together with Bash syntax, it makes the export test expect a .sh
        // file named from project, step, action and "Script", for example "Web - Greet - Run -
        // Script.sh".
        action.Properties[SpecialVariables.Action.Script.ScriptBody] = new PropertyValue("echo " + name);
        action.Properties[SpecialVariables.Action.Script.Syntax] = new PropertyValue("Bash");
        // The process id is derived from the project id. The home-reuse test uses the same
        // derivation to look the process up after it creates a release.
        await Store<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>(services).Add(
            new DeploymentProcess(DeploymentProcessDatabaseId.DeriveFromProjectId(projectId).Value, Space, projectId) { Steps = [new DeploymentStep { Name = "Greet", Actions = [action] }] }, None);
    }

    /// <summary>A source server holding two projects (Web with a runbook and its process), a worker in a pool and a server task with its log.</summary>
    async Task<IServiceProvider> SourceWithTwoProjectsAndATaskLog()
    {
        var source = NewServer("source");
        // Spaces-1 is the default space, and every document seeded below belongs to it.
        await Store<IDocumentStore<Space, string>>(source).Add(new Space(Space.Value, "Default") { IsDefault = true }, None);
        await Store<IDocumentStore<Feed, string>>(source).Add(new OctopusProjectFeed(Space, Feed.BuiltInReleases, "Octopus Server Releases", "octopus-server-releases"), None);
        await AddProject(source, "Projects-1", "Web");
        await AddProject(source, "Projects-2", "Api");
        // The runbook process and the runbook refer to each other by id: OwnerId and RunbookId on
        // one side, RunbookProcessId on the other. The import test checks that this link still
        // holds after import.
        await Store<IDocumentStore<RunbookProcess, RunbookProcessIdentifier>>(source).Add(new RunbookProcess("RunbookProcess-Runbooks-1", Space, new ProjectId("Projects-1")) { OwnerId = "Runbooks-1", RunbookId = "Runbooks-1" }, None);
        await Store<IDocumentStore<Runbook, RunbookIdentifier>>(source).Add(new Runbook("Runbooks-1", Space, new ProjectId("Projects-1"), "Restart") { RunbookProcessId = "RunbookProcess-Runbooks-1" }, None);
        await Store<IDocumentStore<Team, string>>(source).Add(new ConfigurableTeam(Space, new TeamId("Teams-1"), "Operators", "operators", "On call"), None);
        // The import test expects the destination to give this pool a new id and to rewrite the
        // worker's pool reference to match.
        await Store<IDocumentStore<WorkerPool, string>>(source).Add(new StaticWorkerPool("WorkerPools-5", Space, "Linux", "linux", null, false, 0), None);
        var worker = new Worker("Workers-1", Space, "Builder");
        worker.ChangeWorkerPoolIds([new WorkerPoolId("WorkerPools-5")]);
        await Store<IDocumentStore<Worker, string>>(source).Add(worker, None);
        await Store<IDocumentStore<ServerTask, string>>(source).Add(new ServerTask("ServerTasks-7", "Deploy", new JObject(), DateTimeOffset.UtcNow) { SpaceId = Space }, None);
        // The log file name is the lowercased task id plus the suffix _abc. File.WriteAllLines
        // needs the folder to exist, hence the CreateDirectory call first.
        var logs = Store<IOctopusPaths>(source).TaskLogDirectory;
        Directory.CreateDirectory(logs);
        File.WriteAllLines(Path.Combine(logs, "servertasks-7_abc.txt"), [
            """["ServerTasks-7_abc","Info","2026-01-01T10:00:00+00:00","Deploying Web"]""",
            """["ServerTasks-7_abc/1","Info","2026-01-01T10:00:01+00:00","Step 1"]"""
        ]);
        return source;
    }

    [Fact]
    public async Task WholeStoreIsExportedToAFolderWithItsScriptsAndTaskLogs()
    {
        var source = await SourceWithTwoProjectsAndATaskLog();

        // ExtractToFiles moves inline script bodies into separate files that the process document
        // names. --includeTasklogs adds the TaskLogs folder.
        var exitCode = MigratorCommands.Run(source, ["export", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs", "--inlineScripts=ExtractToFiles"]);

        Assert.Equal(0, exitCode);
        // Projects are written under Projects/<space id>.<project name>, for example
        // Projects/Spaces-1.Web.
        var web = Path.Combine(Folder("export"), "Projects", "Spaces-1.Web");
        Assert.True(File.Exists(Path.Combine(web, "Web.json")));
        var variables = File.ReadAllText(Path.Combine(Folder("export"), "Projects", "Spaces-1.Api", "Api-VariableSet.json"));
        Assert.Contains("Hello from Api", variables);
        // The sensitive ApiKey value must not appear in the exported variable set.
        Assert.DoesNotContain("s3cret-of-Api", variables);
        Assert.Equal("echo Web", File.ReadAllText(Path.Combine(web, "Web - Greet - Run - Script.sh")));
        var process = JObject.Parse(File.ReadAllText(Path.Combine(web, "Web-DeploymentProcess.json")));
        // The process document refers to the extracted script file by its name.
        Assert.Contains("Web - Greet - Run - Script.sh", process.ToString());
        Assert.True(File.Exists(Path.Combine(Folder("export"), "metadata.json")));
        // The task's file name has something before the task id, so the test matches on the
        // pattern *.ServerTasks-7.json and expects exactly one file.
        Assert.Single(Directory.GetFiles(Path.Combine(Folder("export"), "ServerTasks"), "*.ServerTasks-7.json"));
        Assert.True(File.Exists(Path.Combine(Folder("export"), "TaskLogs", "servertasks-7_abc.txt")));
    }

    /// <summary>
    /// Exports the standard source into Folder("export") and returns a second server on a fresh
    /// home. Import tests therefore start from a ready folder and an empty store.
    /// </summary>
    async Task<IServiceProvider> ExportedServerAndAnEmptyOne()
    {
        var source = await SourceWithTwoProjectsAndATaskLog();
        Assert.Equal(0, MigratorCommands.Run(source, ["export", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs", "--inlineScripts=ExtractToFiles"]));
        return NewServer("destination");
    }

    static List<Project> Projects(IServiceProvider server) => Store<IDocumentStore<Project, string>>(server).Query().ToList();

    [Fact]
    public async Task ExportIsImportedIntoAnEmptyStoreWithItsTaskLogs()
    {
        var destination = await ExportedServerAndAnEmptyOne();

        var exitCode = MigratorCommands.Run(destination, ["import", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs"]);

        Assert.Equal(0, exitCode);
        // Order() makes the check independent of the order in which projects are imported.
        Assert.Equal(["Api", "Web"], Projects(destination).Select(p => p.Name).Order());
        var web = Projects(destination).Single(p => p.Name == "Web");
        // The process is found through the imported project's id, not by assuming the source id
        // Projects-1 was kept.
        var process = Store<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>(destination).Query().Single(p => p.OwnerId == web.Id);
        Assert.Equal("echo Web", process.Steps.Single().Actions.Single().Properties[SpecialVariables.Action.Script.ScriptBody].Value);
        var variables = Store<IDocumentStore<VariableSet, VariableSetIdentifier>>(destination).Query().Single(v => v.OwnerId == web.Id);
        // The sensitive value, which was kept out of the exported JSON, is restored by the import.
        Assert.Equal("s3cret-of-Web", variables.Variables.Single(v => v.Name == "ApiKey").Value);
        var runbook = Store<IDocumentStore<Runbook, RunbookIdentifier>>(destination).Query().Single();
        Assert.Equal(("Restart", web.Id), (runbook.Name, runbook.ProjectId.Value));
        // The runbook's RunbookProcessId and that process's OwnerId must still point at each
        // other.
        Assert.Equal(runbook.Id.Value, Store<IDocumentStore<RunbookProcess, RunbookProcessIdentifier>>(destination).Query().Single(p => p.Id.Value == runbook.RunbookProcessId).OwnerId);
        Assert.Equal(("Operators", "On call"), Store<IDocumentStore<Team, string>>(destination).Query().ToList().Select(t => (t.Name, t.Description)).Single());
        var pool = Store<IDocumentStore<WorkerPool, string>>(destination).Query().Single();
        // The pool must receive a new destination id, and the worker's pool list must hold exactly
        // that new id.
        Assert.NotEqual("WorkerPools-5", pool.Id);
        Assert.Equal([pool.Id], Store<IDocumentStore<Worker, string>>(destination).Query().Single().WorkerPoolIds.Select(id => id.Value));
        var task = Store<IDocumentStore<ServerTask, string>>(destination).Query().Single();
        var log = Directory.GetFiles(Store<IOctopusPaths>(destination).TaskLogDirectory).Single();
        // The log is renamed for the destination task: its lowercased id followed by the source
        // suffix _abc.
        Assert.StartsWith(task.Id.ToLowerInvariant() + "_abc", Path.GetFileName(log));
        Assert.Contains("Deploying Web", File.ReadAllText(log));
    }

    [Fact]
    public async Task TaskLogsOfSeveralHundredLinesEachAreImportedWhole()
    {
        var source = await SourceWithTwoProjectsAndATaskLog();
        await Store<IDocumentStore<ServerTask, string>>(source).Add(new ServerTask("ServerTasks-8", "Deploy", new JObject(), DateTimeOffset.UtcNow) { SpaceId = Space }, None);
        // Overwrites the log seeded for ServerTasks-7 and adds one for ServerTasks-8, each with
        // 300 JSON lines, so 2 × 300 = 600 lines are expected.
        foreach (var task in new[] { "ServerTasks-7", "ServerTasks-8" })
            File.WriteAllLines(Path.Combine(Store<IOctopusPaths>(source).TaskLogDirectory, task.ToLowerInvariant() + "_abc.txt"),
                Enumerable.Range(1, 300).Select(i => $"""["{task}_abc/{i}","Info","2026-01-01T10:00:00+00:00","Line {i}"]"""));
        Assert.Equal(0, MigratorCommands.Run(source, ["export", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs"]));
        var destination = NewServer("destination");

        // The import runs on a pool thread with a 60-second wait, so an import that hangs on long
        // logs fails the test instead of blocking it.
        var import = Task.Run(() => MigratorCommands.Run(destination, ["import", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs"]));

        Assert.True(import.Wait(TimeSpan.FromSeconds(60)));
        Assert.Equal(0, import.Result);
        // Sums the lines across all destination log files. Two whole files give 600, and any
        // truncated log lowers the total.
        Assert.Equal(600, Directory.GetFiles(Store<IOctopusPaths>(destination).TaskLogDirectory).Sum(f => File.ReadAllLines(f).Length));
    }

    [Fact]
    public async Task DryRunImportWritesNothingAndAMissingFolderOrAnotherPasswordIsRefused()
    {
        var destination = await ExportedServerAndAnEmptyOne();
        // A folder that does not exist is refused.
        Assert.Equal(1, MigratorCommands.Run(destination, ["import", "--directory=" + Folder("nowhere"), "--password=" + Password]));
        // A password other than the export's is refused.
        Assert.Equal(1, MigratorCommands.Run(destination, ["import", "--directory=" + Folder("export"), "--password=another"]));

        // --dryRun reports success but must write neither documents nor task logs.
        Assert.Equal(0, MigratorCommands.Run(destination, ["import", "--directory=" + Folder("export"), "--password=" + Password, "--includeTasklogs", "--dryRun"]));

        Assert.Empty(Projects(destination));
        // Passes when the log folder is missing or empty.
        Assert.False(Directory.Exists(Store<IOctopusPaths>(destination).TaskLogDirectory) && Directory.EnumerateFiles(Store<IOctopusPaths>(destination).TaskLogDirectory).Any());
    }

    [Fact]
    public async Task StrayFilesInTheImportFolderAreLeftAside()
    {
        var destination = await ExportedServerAndAnEmptyOne();
        // A JSON file that is not a document inside Projects, and a text file at the root of the
        // export.
        File.WriteAllText(Path.Combine(Folder("export"), "Projects", "notes.json"), "[\"not a document\"]");
        File.WriteAllText(Path.Combine(Folder("export"), "readme.txt"), "exported for the move");

        Assert.Equal(0, MigratorCommands.Run(destination, ["import", "--directory=" + Folder("export"), "--password=" + Password]));

        // Both projects still import despite the stray files.
        Assert.Equal(2, Projects(destination).Count);
    }

    [Fact]
    public async Task PartialExportByProjectWritesOnlyThatProject()
    {
        var source = await SourceWithTwoProjectsAndATaskLog();

        // --project selects the project by its name.
        var exitCode = MigratorCommands.Run(source, ["export", "--directory=" + Folder("partial"), "--password=" + Password, "--project=Api"]);

        Assert.Equal(0, exitCode);
        Assert.Equal(["Spaces-1.Api"], Directory.GetDirectories(Path.Combine(Folder("partial"), "Projects")).Select(Path.GetFileName));
        // A partial export writes no ServerTasks folder.
        Assert.False(Directory.Exists(Path.Combine(Folder("partial"), "ServerTasks")));
        // An unknown project name is refused with exit code 1.
        Assert.Equal(1, MigratorCommands.Run(source, ["export", "--directory=" + Folder("missing"), "--password=" + Password, "--project=Shop"]));
    }

    [Fact]
    public void ExportConfigurationWithoutAFolderOrPasswordIsRefused()
    {
        var server = NewServer("refused");

        // A directory given as blank counts as missing.
        Assert.Equal(1, MigratorCommands.Run(server, ["export", "--directory= ", "--password=" + Password]));
        // Leaving out the password option entirely is refused as well.
        Assert.Equal(1, MigratorCommands.Run(server, ["export", "--directory=" + Folder("export")]));
        // The refusal must come before any export folder is created.
        Assert.False(Directory.Exists(Folder("export")));
    }

    /// <summary>
    /// The export folder that the README names, imported through the start; the next start on the
    /// same home reads the documents and the master key back, so it creates a release of the imported
    /// project (whose process has the id its project gives it), and a second import of the folder
    /// finds every document there.
    /// </summary>
    [Fact]
    public async Task ImportedFolderIsServedByTheNextStartOnTheSameHomeAndImportedAgainAddsNothing()
    {
        // The prepared export folder is read from the test output directory.
        var folder = Path.Combine(AppContext.BaseDirectory, "BillingExport");
        var first = Start("home");
        Assert.Equal(0, MigratorCommands.Run(first.Services, ["import", "--directory=" + folder, "--password=" + Password]));
        // Encrypts a sample with the first server's master key, so the next start can show it read
        // the same key back.
        var secret = Store<IMasterKeyEncryption>(first.Services).ToCiphertext("s3cret"u8.ToArray());
        // Disposed early so that the next start can take the same home. It is then removed from
        // the list so Dispose does not release it again.
        first.Dispose();
        servers.Remove(first);

        var next = Start("home");
        var second = next.Services;
        // Creating the release needs the restarted server to see the imported Billing project and
        // its process.
        var created = await next.CreateClient().PostAsJsonAsync("/api/Spaces-1/releases/create/v1", new { ProjectName = "Billing", ReleaseVersion = "1.0.0" });
        // The document count, events excluded, is taken before the second import so the two counts
        // can be compared.
        var documents = Documents(second);
        Assert.Equal(0, MigratorCommands.Run(second, ["import", "--directory=" + folder, "--password=" + Password]));

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var release = Store<IDocumentStore<Release, ReleaseId>>(second).Query().Single();
        Assert.Equal(("1.0.0", "Billing"), (release.Version, Projects(second).Single(p => p.Id == release.ProjectId.Value).Name));
        Assert.NotNull(await Store<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>(second).GetOrNullAsync(DeploymentProcessDatabaseId.DeriveFromProjectId(release.ProjectId), None));
        // Importing the same folder again adds no documents.
        Assert.Equal(documents, Documents(second));
        Assert.Equal("s3cret"u8.ToArray(), Store<IMasterKeyEncryption>(second).ToPlaintext(secret));
    }

    /// <summary>
    /// An export of space Billing (Spaces-2) imported where Billing is held under another id: the space
    /// is matched by its name and its feed by its name in that space, and the feed's identity is found
    /// by the source space and id that the importers ask with; two exported feeds of another name, new
    /// to that space, are reported as a conflict. (Identities only: a server more would pass the test
    /// process's limit of EF Core service providers.)
    /// </summary>
    [Fact]
    public void TheDocumentsOfASpaceHeldUnderAnotherIdAreMatchedAndFoundByTheirSourceSpace()
    {
        var log = new SystemLog();
        // The importers and the identity map get null dependencies because only matching and
        // lookup are exercised here.
        var (spaces, feeds, map) = (new SpaceImporter(null!, log), new FeedImporter(null!, log), new IdentityMap(null!, log));
        // The destination already holds space Billing as Spaces-7 and its NuGet feed Packages as
        // Feeds-9.
        map.AddDestinationDocument<Space, string>(spaces, new Space("Spaces-7", "Billing"));
        map.AddDestinationDocument<Feed, string>(feeds, new NuGetFeed(new SpaceId("Spaces-7"), new FeedId("Feeds-9"), "Packages", "packages", null));
        // Wraps JSON as an imported document. The $type field names the model type to read it as.
        static ImportedDocument Exported(string json) => new(JObject.Parse(json), new JsonSerializer(), null!);
        var feed = Exported("""{ "$type": "Octopus.Core.Model.Feeds.NuGetFeed, Octopus.Core", "Id": "Feeds-2", "SpaceId": "Spaces-2", "Name": "Packages" }""");

        // Source space Spaces-2 is matched by its name to Spaces-7, which the feed's match below
        // depends on.
        map.MatchImportedDocument(null!, spaces, Exported("""{ "$type": "Octopus.Core.Model.Spaces.Space, Octopus.Core", "Id": "Spaces-2", "Name": "Billing" }"""), () => "Spaces-8");
        var matched = map.MatchImportedDocument(null!, feeds, feed, () => "Feeds-10");

        // The result is Feeds-9, not the factory's Feeds-10, because the feed was matched by its
        // name inside the matched space.
        Assert.Equal("Feeds-9", matched.DestinationId);
        Assert.Same(matched, map.Lookup(feed));
        // Remap is asked with the source space and the source id, as the importers ask.
        Assert.Equal("Feeds-9", map.Remap(new SpaceId("Spaces-2"), "Feeds-2"));

        // A context is passed here so that the conflict can be recorded in its Result.
        var context = new ImportContext(new ImporterConfiguration([], null!, default, default), null!, null!, map, null!, null!);
        // Two source feeds, both named Other in Spaces-2, share one match key, so the second is
        // reported instead of matched.
        foreach (var id in new[] { "Feeds-3", "Feeds-4" })
            map.MatchImportedDocument(context, feeds, Exported($$"""{ "$type": "Octopus.Core.Model.Feeds.NuGetFeed, Octopus.Core", "Id": "{{id}}", "SpaceId": "Spaces-2", "Name": "Other" }"""), () => "Feeds-11");
        Assert.Contains("Two source objects have same key", context.Result.Errors.Single());
    }

    /// <summary>An older export keeps a project's deployment settings on the project document; the import moves them to the project's settings.</summary>
    [Fact]
    public void DeploymentSettingsOnAnOlderProjectDocumentAreImportedWithItsConnectivityPolicy()
    {
        var folder = Folder("older");
        // Copies the whole BillingExport tree into a private folder, so editing the project file
        // leaves the shared copy unchanged.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "BillingExport"), "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(folder, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "BillingExport"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        var project = Path.Combine(folder, "Projects", "Spaces-1.Billing", "Billing.json");
        var json = JObject.Parse(File.ReadAllText(project));
        // Puts the guided-failure mode and the connectivity policy on the project document, where
        // an older export keeps them.
        json["DefaultGuidedFailureMode"] = "On";
        json["ProjectConnectivityPolicy"] = JObject.Parse("""{ "SkipMachineBehavior": "SkipUnavailableMachines", "TargetRoles": ["web"], "AllowDeploymentsToNoTargets": true, "ExcludeUnhealthyTargets": true }""");
        File.WriteAllText(project, json.ToString());
        var server = NewServer("home");

        Assert.Equal(0, MigratorCommands.Run(server, ["import", "--directory=" + folder, "--password=" + Password]));

        // Scans every table holding DeploymentSettings and expects exactly one such document.
        var settings = Store<InMemoryDocumentStorage>(server).TablesOf(typeof(DeploymentSettings)).SelectMany(t => t.Values).OfType<DeploymentSettings>().Single();
        var policy = settings.ConnectivityPolicy;
        Assert.Equal((GuidedFailureMode.On, SkipMachineBehavior.SkipUnavailableMachines, "web", true, true),
            (settings.DefaultGuidedFailureMode, policy.SkipMachineBehavior, policy.TargetRoles.Single(), policy.AllowDeploymentsToNoTargets, policy.ExcludeUnhealthyTargets));
    }

    /// <summary>The documents in the store, but the events that each import records.</summary>
    static int Documents(IServiceProvider server) => Store<InMemoryDocumentStorage>(server).TablesOf(typeof(object)).SelectMany(t => t.Values).Count(d => d is not Event);

    /// <summary>
    /// Servers are disposed before the tree is deleted, so their home folders are no longer in use.
    /// </summary>
    public void Dispose()
    {
        foreach (var server in servers)
            server.Dispose();
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }
}
