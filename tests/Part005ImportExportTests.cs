/*
 * Covers project export and import through the server's Autofac scope and mediator. It uploads and
 * previews password-protected archives, queues export and import tasks, and runs them with one
 * pass of the task queue. It also drives the import document sources directly against a staged
 * export set. Each test that stores documents makes its own space with a random id, so tests
 * sharing the collection's database do not see each other's data. Archive builds a zip that holds
 * only a manifest, and Stage serializes given documents with obscured ids into a directory that
 * ImportDocumentProvider.Factory reads. The direct-import tests wrap that provider in an
 * ImportContext over a fresh database context, with queries scoped to the target space.
 */
using System.IO.Compression;
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Core.Configuration;
using Octopus.Core.Features.Projects.MessageContracts;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Tenants;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Spaces;
using Octopus.ImportExport.DocumentSources;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.Variables;
using Octopus.Variables.Special;
using Microsoft.EntityFrameworkCore;
using Octopus.Shared.Util;
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.ImportExport;
using Octopus.Upgraders;
using Octopus.ImportExport.Export;
using Octopus.ImportExport.Import;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Configuration;

namespace Octopus.Tests;

/// <summary>Project export and import (part 005), through the start's container and mediator.</summary>
[Collection(ServerCollection.Name)]
public class Part005ImportExportTests(ServerFactory server)
{
    static readonly CancellationToken None = CancellationToken.None;
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>();
    IMediator Mediator => scope.Resolve<IMediator>();

    async Task<SpaceId> NewSpace()
    {
        // Eight hex characters of a new GUID give each test its own id, for example
        // Spaces-3f9a0c1b, which also serves as the space's name.
        var spaceId = new SpaceId("Spaces-" + Guid.NewGuid().ToString("N")[..8]);
        await scope.Resolve<IDocumentStore<Space, string>>().Add(new Space(spaceId.Value, spaceId.Value), None);
        return spaceId;
    }

    /// <summary>An archive holding only a manifest (one project with one channel), written with the password.</summary>
    byte[] Archive(string password)
    {
        // No id writer is passed, because only SerializeObject is called. The password given here
        // is the one a preview must match.
        var serializer = new ExportSerializer(null!, scope.Resolve<IRelationalStorageSerializationConvertersRegistry>(), password.ToSensitiveString());
        // The channel is tied to the project through ParentId, which is how the preview lists
        // Default under Web.
        var manifest = new ExportManifest([], [
            new ManifestEntry { Id = "Projects-1", Name = "Web", DocumentType = "Project" },
            new ManifestEntry { Id = "Channels-1", Name = "Default", DocumentType = "Channel", ParentId = "Projects-1" }
        ]);
        using var buffer = new MemoryStream();
        // leaveOpen keeps the buffer usable, and the zip is disposed before ToArray, so the
        // archive is fully written into the buffer by then.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry("manifest.json").Open()))
            writer.Write(serializer.SerializeObject(manifest));
        return buffer.ToArray();
    }

    [Fact]
    public async Task UploadedArchiveIsListedAndPreviewedOnlyWithItsPassword()
    {
        var spaceId = await NewSpace();
        var bytes = Archive("Corr3ct-Horse");
        // The stream factory hands out a new stream over the same bytes each time it is called.
        var uploaded = await Mediator.Do(new UploadImportFileCommand { SpaceId = spaceId, File = new UploadedFile("export.zip", bytes.Length, () => new MemoryStream(bytes)) }, None);
        // A zero-length upload is refused with a DomainException.
        await Assert.ThrowsAsync<DomainException>(() => Mediator.Do(new UploadImportFileCommand { SpaceId = spaceId, File = new UploadedFile("empty.zip", 0, () => new MemoryStream()) }, None));

        var listed = await Mediator.Request(new GetProjectsImportFilesListRequest { SpaceId = spaceId }, None);
        Assert.Equal("export.zip", Assert.Single(listed.Files).Name);
        // File.Name holds the full stored path, the space's upload directory joined with the
        // original file name.
        Assert.Equal(Path.Combine(scope.Resolve<UploadedFilePathProvider>().UploadedProjectImportFileDirectory(spaceId), "export.zip"), uploaded.File.Name);

        // A local builder, so the same upload can be previewed with the right password and with a
        // wrong one.
        GetProjectsImportPreviewCommand Preview(string password) => new()
        {
            SpaceId = spaceId, ImportSource = new ProjectImportFromUploadSource { UploadedFileId = "export.zip" }, Password = new SensitiveValue { NewValue = password }
        };
        var preview = await Mediator.Do(Preview("Corr3ct-Horse"), None);
        var project = Assert.Single(preview.Projects);
        Assert.Equal("Web", project.Name);
        Assert.Equal(["Default"], project.Channels);

        // A wrong password surfaces as a DomainException, not as an empty preview.
        var wrong = await Assert.ThrowsAsync<DomainException>(() => Mediator.Do(Preview("Wrong-Horse1"), None));
        Assert.Contains("password provided was incorrect", wrong.Message);
    }

    /// <summary>
    /// A project with a variable and a step is exported by the task runner, previewed from the
    /// export task's artifact and imported into another space: the import stops at the licence
    /// check (no licence is installed here), before it writes anything.
    /// </summary>
    [Fact]
    public async Task ExportedProjectIsPreviewedAndItsImportStopsAtTheLicence()
    {
        // Two spaces, so the import goes into a space where the project does not exist.
        var (source, target) = (await NewSpace(), await NewSpace());
        // One suffix for every id and the project name keeps these documents distinct from those
        // of other tests and runs.
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var projectId = new ProjectId("Projects-" + suffix);
        var lifecycle = new Lifecycle(source, new LifecycleId("Lifecycles-" + suffix), "Default", "default");
        var group = new ProjectGroup("ProjectGroups-" + suffix, source, "All", "all");
        var variables = ProjectVariables.CreateForDatabase(source, projectId, null);
        variables.AddOrReplaceVariable("Greeting", "Hello");
        // The process id is derived from the project id, since the project below names no process
        // of its own.
        var process = new DeploymentProcess(DeploymentProcessDatabaseId.DeriveFromProjectId(projectId).Value, source, projectId)
        {
            Steps = [new DeploymentStep { Name = "Say hello", Actions = [new DeploymentAction { Name = "Say hello", ActionType = "Octopus.Script" }] }]
        };
        await scope.Resolve<IDocumentStore<Lifecycle, string>>().Add(lifecycle, None);
        await scope.Resolve<IDocumentStore<ProjectGroup, string>>().Add(group, None);
        await scope.Resolve<IDocumentStore<ProjectVariables, VariableSetIdentifier>>().Add(variables, None);
        await scope.Resolve<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>().Add(process, None);
        await scope.Resolve<IDocumentStore<Project, string>>().Add(new Project(projectId.Value, "Web " + suffix, source)
        {
            LifecycleId = lifecycle.Id, ProjectGroupId = group.Id, VariableSetId = variables.Id.Value, PersistenceSettings = new DatabasePersistenceSettings()
        }, None);

        // This only queues the export. RunPass then runs the queued tasks, so the export task has
        // finished when it is read back.
        var export = await Mediator.Do(new ExportProjectCommand { IncludedProjectIds = [projectId], Password = new SensitiveValue { NewValue = "Corr3ct-Horse" } }, None);
        await scope.Resolve<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);
        var tasks = scope.Resolve<IDocumentStore<ServerTask, string>>();
        var exportTask = await tasks.GetAsync(export.TaskId, None);
        // On failure, the task's error message becomes the assertion text.
        Assert.True(exportTask.State == ServerTaskState.Success, exportTask.ErrorMessage);
        // The manifest lists the upgrade scripts this database has run, so an import runs only later ones.
        Assert.Equal(scope.Resolve<IUpgradeScriptProvider>().GetScripts().Select(s => s.Name), scope.Resolve<IExportManifestDbSchemaProvider>().GetSchemaVersions());

        // Preview and import read the export from the source space's export task instead of from
        // an upload.
        var fromExport = new ProjectImportFromSpaceSource { TaskId = exportTask.Id, SpaceId = source.Value };
        var preview = await Mediator.Do(new GetProjectsImportPreviewCommand { SpaceId = target, ImportSource = fromExport, Password = new SensitiveValue { NewValue = "Corr3ct-Horse" } }, None);
        Assert.Equal("Web " + suffix, Assert.Single(preview.Projects).Name);

        // The import command takes its password as a plain string, unlike the SensitiveValue in
        // the preview and export commands.
        var import = await Mediator.Do(new ImportProjectCommand { SpaceId = target, ImportSource = fromExport, Password = "Corr3ct-Horse" }, None);
        await scope.Resolve<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);
        var importTask = await tasks.GetAsync(import.TaskId!.Value, None);
        Assert.Equal(ServerTaskState.Failed, importTask.State);
        // The licence check fails the task before anything is written, so no project exists in the
        // target space.
        Assert.True(importTask.ErrorMessage!.Contains("exceed the limits of your current license"), importTask.ErrorMessage);
        Assert.DoesNotContain(scope.Resolve<IDocumentStore<Project, string>>().Query(), p => p.SpaceId == target);
    }

    /// <summary>The refused archive's staging directory (found by an entry of its own) is deleted.</summary>
    [Fact]
    public async Task AnArchiveOlderThanTheCurrentVersionIsRefused()
    {
        var spaceId = await NewSpace();
        // A unique entry name lets the check at the end find this archive's staging directory
        // among any others.
        var marker = "marker-" + Guid.NewGuid().ToString("N");
        using var buffer = new MemoryStream();
        buffer.Write(Archive("Corr3ct-Horse")); // no version entry: an archive of version 1.0.0
        // Update mode reopens the finished archive in the same buffer to append the marker entry,
        // and leaveOpen keeps the buffer for ToArray.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Update, true))
            zip.CreateEntry(marker);
        var bytes = buffer.ToArray();
        await Mediator.Do(new UploadImportFileCommand { SpaceId = spaceId, File = new UploadedFile("old.zip", bytes.Length, () => new MemoryStream(bytes)) }, None);

        var import = await Mediator.Do(new ImportProjectCommand { SpaceId = spaceId, ImportSource = new ProjectImportFromUploadSource { UploadedFileId = "old.zip" }, Password = "Corr3ct-Horse" }, None);
        await scope.Resolve<Octopus.Server.Tasks.ServerTaskQueue>().RunPass(None);
        var task = await scope.Resolve<IDocumentStore<ServerTask, string>>().GetAsync(import.TaskId!.Value, None);
        Assert.Equal(ServerTaskState.Failed, task.State);
        Assert.Contains("(1.0.0) is not supported", task.ErrorMessage);
        // No directory under the temp folder's Octopus directory may still hold the marker file
        // after the refused import.
        Assert.DoesNotContain(Directory.GetDirectories(Path.Combine(Path.GetTempPath(), "Octopus")), staging => File.Exists(Path.Combine(staging, marker)));
    }

    [Fact]
    public async Task ExportIsQueuedOnlyWithAStrongPassword()
    {
        var spaceId = await NewSpace();
        var projectId = "Projects-" + Guid.NewGuid().ToString("N")[..8];
        await scope.Resolve<IDocumentStore<Project, string>>().Add(new Project(projectId, "Web", spaceId), None);
        ExportProjectCommand Export(string password) => new() { IncludedProjectIds = [new ProjectId(projectId)], Password = new SensitiveValue { NewValue = password } };

        // 'password' is refused before any task is queued.
        var weak = await Assert.ThrowsAsync<DomainException>(() => Mediator.Do(Export("password"), None));
        Assert.Contains("too weak", weak.Message);

        // A strong password queues the task, which nothing runs in this test, so it stays Queued.
        var response = await Mediator.Do(Export("Corr3ct-Horse"), None);
        var task = await scope.Resolve<IDocumentStore<ServerTask, string>>().GetAsync(response.TaskId, None);
        Assert.Equal(("ExportProjects", ServerTaskState.Queued, spaceId), (task.Name, task.State, task.SpaceId));
        // Queuing also writes an event in the space that names the exported project.
        Assert.Contains(scope.Resolve<IDocumentStore<Event, string>>().Query(), e => e.SpaceId == spaceId && e.Message == "Export queued for projects Web");
    }

    [Fact]
    public async Task ImportIsQueuedWithAPassword()
    {
        var spaceId = await NewSpace();
        // No file called export.zip is uploaded in this space, and queuing the import succeeds
        // regardless.
        ImportProjectCommand Import(string password) => new() { SpaceId = spaceId, ImportSource = new ProjectImportFromUploadSource { UploadedFileId = "export.zip" }, Password = password };

        // A password of only whitespace is refused.
        await Assert.ThrowsAsync<DomainException>(() => Mediator.Do(Import(" "), None));
        var response = await Mediator.Do(Import("Corr3ct-Horse"), None);
        var task = await scope.Resolve<IDocumentStore<ServerTask, string>>().GetAsync(response.TaskId!.Value, None);
        Assert.Equal(("ImportProjects", spaceId), (task.Name, task.SpaceId));
    }

    [Fact]
    public void ExportObscuresTheIdsOfTheExportedDocumentsButNotTheirNames()
    {
        var spaceId = new SpaceId("Spaces-1");
        // The name begins with the id text, and the assertions show that only id fields change;
        // nothing here is stored.
        var project = new Project("Projects-12", "Projects-12 site", spaceId) { VariableSetId = "variableset-Projects-12" };
        var runbook = new Runbook("Runbooks-3", spaceId, new ProjectId("Projects-12"), "Tidy") { Environments = { new DeploymentEnvironmentId("Environments-1") } };
        var log = scope.Resolve<ITaskLogFactory>().Create(new CorrelationId("ServerTasks-export-ids"));

        // UpdateDocumentIds changes the documents in place.
        scope.Resolve<IExportDocumentIdWriter>().UpdateDocumentIds([new ExportDocument<Project>(project), new ExportDocument<Runbook, RunbookIdentifier>(runbook)], log);

        // Each obscured id is the original with '-' and the well-known suffix appended, so
        // Projects-12 becomes Projects-12 followed by that ending.
        const string obscured = "-" + ExportDocumentIdBase.WellKnownIdSuffix;
        // The project's own id changes, while its Name and VariableSetId stay as they were.
        Assert.Equal(("Projects-12" + obscured, "Projects-12 site", "variableset-Projects-12"), (project.Id, project.Name, project.VariableSetId));
        // References to other documents are obscured too: the runbook's ProjectId and each
        // environment id.
        Assert.Equal(("Runbooks-3" + obscured, "Projects-12" + obscured), (runbook.Id.Value, runbook.ProjectId.Value));
        Assert.Equal(["Environments-1" + obscured], runbook.Environments.Select(e => e.Value));
        // UnobscureId removes the suffix and gives back Projects-12.
        Assert.Equal("Projects-12", ExportDocumentIdBase.UnobscureId(project.Id));
    }

    /// <summary>The documents, exported with the password (their ids obscured), staged as an import stages an archive.</summary>
    ExportSet Stage(SensitiveString password, params ExportDocument[] documents)
    {
        // Unlike the serializer in Archive, this one gets the id writer, because
        // CreateExportModelsAndUpdateIds obscures the documents' ids in place.
        var serializer = new ExportSerializer(scope.Resolve<IExportDocumentIdWriter>(), scope.Resolve<IRelationalStorageSerializationConvertersRegistry>(), password);
        serializer.CreateExportModelsAndUpdateIds(documents, scope.Resolve<ITaskLogFactory>().Create(new CorrelationId("ServerTasks-export-set")));
        // Each call gets a new staging directory under the server's home, so repeated stages never
        // share files.
        var staging = Path.Combine(server.HomeDirectory, "Staging-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(staging);
        var manifestReaderWriter = scope.Resolve<ManifestReaderWriterFactory>().Create(password);
        // The manifest lists nothing; the documents are added to the set one file at a time below.
        manifestReaderWriter.WriteManifest(new ExportManifest([], []), staging);
        var exportSet = new ExportSet(scope.Resolve<IOctopusFileSystem>(), staging, manifestReaderWriter);
        foreach (var document in documents)
            exportSet.AddExportSetFile(((dynamic)document.Document).Id.ToString(), document.DocumentType.Name, (document.Document as INamed)?.Name ?? "", serializer.SerializeDocument(document));
        return exportSet;
    }

    [Fact]
    public void ImportedDocumentsGetNewIdsAndKeepTheIdsTheyWereExportedUnderAndTheirSensitiveValues()
    {
        var password = "Corr3ct-Horse".ToSensitiveString();
        var variables = ProjectVariables.CreateForDatabase(new SpaceId("Spaces-1"), new ProjectId("Projects-12"), null);
        variables.AddOrReplaceVariable("ApiKey", "s3cret-of-Web", isSensitive: true);
        var exportSet = Stage(password, new ExportDocument<Project>(new Project("Projects-12", "Web", new SpaceId("Spaces-1"))), new ExportDocument<ProjectVariables, VariableSetIdentifier>(variables));

        // The factory reads the staged set with the same password and takes new ids from the
        // container's allocator.
        var documents = scope.Resolve<ImportDocumentProvider.Factory>()(exportSet, password, scope.Resolve<IIdAllocator>());
        var imported = Assert.Single(documents.GetAll<Project, string>());

        // OriginalId is the id the document was exported under, the obscured one.
        Assert.Equal("Projects-12-" + ExportDocumentIdBase.WellKnownIdSuffix, imported.OriginalId);
        Assert.Equal("Web", imported.Document.Name);
        // The new id is allocated in the Projects- range and differs from the exported one.
        Assert.StartsWith("Projects-", imported.Document.Id);
        Assert.NotEqual(imported.OriginalId, imported.Document.Id);
        // The sensitive value does not appear in the staged JSON, yet the imported variable has it
        // back.
        Assert.DoesNotContain("s3cret", exportSet.TryGet(variables.Id)!.JsonString);
        Assert.Equal("s3cret-of-Web", documents.GetRequired<ProjectVariables, VariableSetIdentifier>(variables.Id).Document.Variables.Single().Value);
    }

    [Fact]
    public async Task ImportedProjectGroupsAreMatchedByNameInTheTargetSpaceOrCreatedInIt()
    {
        var target = await NewSpace();
        var groups = scope.Resolve<IDocumentStore<ProjectGroup, string>>();
        // A group named Web, under a random id, already exists in the target space.
        var existing = new ProjectGroup("ProjectGroups-" + Guid.NewGuid().ToString("N")[..8], target, "Web", "web");
        await groups.Add(existing, None);
        var source = new SpaceId("Spaces-1");
        var password = "Corr3ct-Horse".ToSensitiveString();
        // Two exported groups: Web has a namesake in the target space and Tools has none.
        var exportSet = Stage(password,
            new ExportDocument<ProjectGroup>(new ProjectGroup("ProjectGroups-901", source, "Web", "web")),
            new ExportDocument<ProjectGroup>(new ProjectGroup("ProjectGroups-902", source, "Tools", "tools")));

        var idAllocator = scope.Resolve<IIdAllocator>();
        // The import context gets its own database context and queries limited to the target
        // space.
        await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
        using var context = new ImportContext(scope.Resolve<ImportDocumentProvider.Factory>()(exportSet, password, idAllocator), scope.Resolve<ITaskLogFactory>().Create(new CorrelationId("ServerTasks-import-groups")),
            target, scope.Resolve<IWriteQueryExecutor>(), scope.Resolve<ITaskLogFactory>(), QueryOptions.ForSpaceContext(SpacePartitionsDefinition.SpecificSpace(target)), db, idAllocator);
        // The last argument is passed as null! in this test.
        var result = new ProjectGroupDocumentSource(groups).ImportDocuments(context, ["ProjectGroups-901", "ProjectGroups-902"], null!);

        // Web is mapped to the existing group instead of a new one.
        Assert.Equal(existing.Id, result.GetMapping("ProjectGroups-901").TargetId);
        // Tools is created in the target space under a newly allocated id.
        var created = await groups.GetAsync(result.GetMapping("ProjectGroups-902").TargetId, None);
        Assert.Equal(("Tools", target), (created.Name, created.SpaceId));
        Assert.NotEqual("ProjectGroups-902", created.Id);
    }

    /// <summary>
    /// Actions that leave a template's package parameter at its default or name no team are
    /// imported with their template retargeted and nothing to look up.
    /// </summary>
    [Fact]
    public async Task ActionsLeavingATemplatePackageAtItsDefaultOrNamingNoTeamAreImported()
    {
        var target = await NewSpace();
        var password = "Corr3ct-Horse".ToSensitiveString();
        var template = new ActionTemplate("ActionTemplates-901", new SpaceId("Spaces-1"), "Deploy site " + Guid.NewGuid().ToString("N")[..8]) { ActionType = "Octopus.Script", ImmutableId = Guid.NewGuid().ToString() };
        // The template's only parameter is a package control, and the action sets no value for it,
        // leaving it at its default.
        template.ChangeParameters([new ActionTemplateParameter("Site.Package") { DisplaySettings = new Dictionary<string, string> { ["Octopus.ControlType"] = "Package" } }]);
        var exportSet = Stage(password, new ExportDocument<ActionTemplate>(template));
        var fromTemplate = new DeploymentAction { Name = "Deploy site", ActionType = "Octopus.Script" };
        // The action names the exported template id, and the import rewrites this property in
        // place.
        fromTemplate.Properties[SpecialVariables.Action.Template.Id] = new PropertyValue(template.Id);
        var approval = new DeploymentAction { Name = "Approve", ActionType = SpecialVariables.Action.Manual.ActionTypeName };
        // An empty team list, as with the email's CC teams below, so there are no teams to look
        // up.
        approval.Properties[SpecialVariables.Action.Manual.ResponsibleTeamIds] = new PropertyValue("");
        var email = new DeploymentAction { Name = "Tell", ActionType = SpecialVariables.Action.Email.ActionTypeName };
        email.Properties[SpecialVariables.Action.Email.CCTeamIds] = new PropertyValue("");

        var idAllocator = scope.Resolve<IIdAllocator>();
        await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
        var log = scope.Resolve<ITaskLogFactory>().Create(new CorrelationId("ServerTasks-import-actions"));
        using var context = new ImportContext(scope.Resolve<ImportDocumentProvider.Factory>()(exportSet, password, idAllocator), log,
            target, scope.Resolve<IWriteQueryExecutor>(), scope.Resolve<ITaskLogFactory>(), QueryOptions.ForSpaceContext(SpacePartitionsDefinition.SpecificSpace(target)), db, idAllocator);
        // The actions are imported together with the template they point at.
        scope.Resolve<ActionDocumentSource>().ImportDocuments(context, [fromTemplate, approval, email], log, new RootImportExportBreadcrumb());

        // The rewritten property now loads a template with the same name in the target space.
        var imported = context.QueryExecutor.LoadRequired<ActionTemplate>(fromTemplate.Properties[SpecialVariables.Action.Template.Id].Value);
        Assert.Equal((template.Name, target), (imported.Name, imported.SpaceId));
        // The empty team list is still empty after the import.
        Assert.Equal("", approval.Properties[SpecialVariables.Action.Manual.ResponsibleTeamIds].Value);
    }

    /// <summary>
    /// A tenant's value of a shared variable set, scoped to an environment that the target space holds
    /// under another id, is found when the same export is imported again, and not stored twice.
    /// </summary>
    [Fact]
    public async Task ATenantsSharedSetValueImportedAgainIsNotStoredTwice()
    {
        var target = await NewSpace();
        var (suffix, source) = (Guid.NewGuid().ToString("N")[..8], new SpaceId("Spaces-1"));
        var targetTenantId = new TenantId("Tenants-" + suffix);
        var password = "Corr3ct-Horse".ToSensitiveString();
        // Builds a fresh export set on each call from the same source ids, as importing one export
        // twice would.
        async Task Import()
        {
            // A value in library set 901 for tenant 901, scoped below to Environments-901.
            var value = new TenantVariable("TenantVariables-901", source, new TenantId("Tenants-901"), "LibraryVariableSets-901", "template-" + suffix, "eu-west") { OwnerType = TenantVariableSetOwnerType.LibraryVariableSet };
            value.ChangeVariableScopes([new DeploymentEnvironmentId("Environments-901")]);
            // The environment's name and slug carry the suffix, so the environment it maps to in
            // the target space belongs to this test alone.
            var exportSet = Stage(password, new ExportDocument<Project>(new Project("Projects-901", "Web", source)),
                new ExportDocument<DeploymentEnvironmentBase>(new StaticDeploymentEnvironment("Environments-901", "Production " + suffix, source) { Slug = "production-" + suffix }),
                new ExportDocument<TenantVariable>(value));
            var idAllocator = scope.Resolve<IIdAllocator>();
            await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
            using var context = new ImportContext(scope.Resolve<ImportDocumentProvider.Factory>()(exportSet, password, idAllocator), scope.Resolve<ITaskLogFactory>().Create(new CorrelationId("ServerTasks-import-tenant-values")),
                target, scope.Resolve<IWriteQueryExecutor>(), scope.Resolve<ITaskLogFactory>(), QueryOptions.ForSpaceContext(SpacePartitionsDefinition.SpecificSpace(target)), db, idAllocator);
            // The staged value, with its ids as they were exported.
            var imported = context.DocumentProvider.GetAll<TenantVariable, string>().Single().Document;
            // Writes the value for targetTenantId under LibraryVariableSets- plus the suffix,
            // passing the value's tenant and owner ids and the project's exported id as they came
            // from the export.
            scope.Resolve<TenantVariableDocumentSource>().ImportLibraryVariableDocuments(context, targetTenantId, imported.TenantId, "LibraryVariableSets-" + suffix, imported.OwnerId,
                context.DocumentProvider.GetAll<Project, string>().Single().OriginalId, new ImportExportBreadcrumb<Tenant>([], "Acme", false), scope.Resolve<CertificateDocumentSource>());
        }

        await Import();
        // The second import must find the first import's value instead of adding another.
        await Import();

        // Exactly one value is stored for the tenant, and its scope names an environment id in the
        // target space, not the exported one.
        var stored = Assert.Single(scope.Resolve<IWriteQueryExecutor>().Query<TenantVariable>().Where(v => v.TenantId == targetTenantId).ToList());
        Assert.NotEqual("Environments-901", stored.VariableScopes.Single().EnvironmentId.Value);
    }

    [Fact]
    public void UploadedFilePathStaysInTheSpaceUploadFolder()
    {
        // Built directly, with the temp directory as home; no container is involved.
        var paths = new UploadedFilePathProvider(new OctopusPaths(new HomeConfiguration(Path.GetTempPath())));
        var spaceId = new SpaceId("Spaces-1");

        Assert.Equal(Path.Combine(paths.UploadedProjectImportFileDirectory(spaceId), "a.zip"), paths.UploadedProjectImportFilePath(spaceId, "a.zip"));
        // A relative path that climbs out of the upload folder is refused.
        Assert.Throws<ArgumentException>(() => paths.UploadedProjectImportFilePath(spaceId, "../a.zip"));
        // An absolute path is refused as well.
        Assert.Throws<ArgumentException>(() => paths.UploadedProjectImportFilePath(spaceId, Path.GetFullPath("/tmp/a.zip")));
    }
}
