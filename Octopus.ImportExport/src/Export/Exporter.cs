/*
 * Runs one export inside a unit of work. It picks the dependency scanner whose types match the
 * model, id and argument types, scans the space, and rewrites ids through the serializer. It then
 * builds the manifest and writes both the zip and the package reference list with one shared date
 * stamp. Last, it stores an event naming the exported projects. Failures are logged verbosely and
 * rethrown.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.UnitsOfWork;
using Octopus.Core.Model.Events;
using Octopus.Core.Properties;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Serialization.ExportModel;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;
using Octopus.Time;

namespace Octopus.ImportExport.Export;

class Exporter : IExporter
{
    readonly IExportFileWriter fileWriter;
    readonly IExportPackageReferenceWriter packageReferenceWriter;
    readonly IClock clock;
    readonly IExportManifestProvider manifestProvider;
    readonly IExportDocumentIdWriter idWriter;
    readonly IRelationalStorageSerializationConvertersRegistry convertersRegistry;
    readonly IUnitOfWorkExecutor unitOfWorkExecutor;
    readonly ITaskLogStackFactory taskLogFactory;

    public Exporter(
        IExportFileWriter fileWriter,
        IExportPackageReferenceWriter packageReferenceWriter,
        IClock clock,
        IExportManifestProvider manifestProvider,
        IExportDocumentIdWriter idWriter,
        IRelationalStorageSerializationConvertersRegistry convertersRegistry,
        IUnitOfWorkExecutor unitOfWorkExecutor,
        ITaskLogStackFactory taskLogFactory)
    {
        this.fileWriter = fileWriter;
        this.packageReferenceWriter = packageReferenceWriter;
        this.clock = clock;
        this.manifestProvider = manifestProvider;
        this.idWriter = idWriter;
        this.unitOfWorkExecutor = unitOfWorkExecutor;
        this.taskLogFactory = taskLogFactory;
        this.convertersRegistry = convertersRegistry;
    }

    public async Task Export<TEntryPointModel, TEntryPointModelId, TExportTaskArguments>(
        SpaceId spaceId,
        TExportTaskArguments taskArguments,
        CancellationToken cancellationToken)
        where TEntryPointModel : Data.Model.IId<TEntryPointModelId>
        where TExportTaskArguments : ExportTaskArguments<TEntryPointModel>
    {
        // The task log is taken before the unit of work starts and is captured by the lambda.
        var taskLog = taskLogFactory.PeekTaskLog();
        await unitOfWorkExecutor.Execute(
            async (IDependencyScanner[] dependencyScanners, IEventStore eventStore, CancellationToken ct) =>
            {
                // The first scanner matching all three type arguments is used. If there is none,
                // the export fails before anything is written.
                var scanner = dependencyScanners.OfType<IDependencyScanner<TEntryPointModel, TEntryPointModelId, TExportTaskArguments>>().FirstOrDefault();

                if (scanner == null)
                {
                    throw new InvalidOperationException("No dependency scanner found");
                }

                try
                {
                    var serializer = new ExportSerializer(idWriter, convertersRegistry, taskArguments.Password);

                    var exportables = await scanner.Scan(spaceId, taskArguments, taskLog, ct);
                    // Must run before BuildManifest, so the manifest is built from documents whose
                    // ids are already obscured; that is why the event below unobscures project
                    // ids.
                    serializer.CreateExportModelsAndUpdateIds(exportables, taskLog);
                    var manifest = manifestProvider.BuildManifest(exportables);
                    // The format uses hyphens in place of colons so the stamp can be used in file
                    // names.
                    var dateStamp = clock.GetLocalTime().ToString("yyyy-MM-ddTHH-mm-ss");

                    // The manifest is split: the zip gets everything except package references,
                    // and the package list file gets only those.
                    await fileWriter.ExportDocuments(serializer, manifest.WithoutPackageReferences(), dateStamp, taskLog, cancellationToken);
                    await packageReferenceWriter.WritePackageReferences(manifest.PackageReferencesOnly(), taskArguments.Password, dateStamp, taskLog, cancellationToken);

                    var ev = Event.Build(EventCategory.ProjectExported, spaceId)
                        .Append("Exported projects ");

                    var isFirst = true;

                    // Project names are joined with ", "; with no project entries the event text
                    // is just "Exported projects ".
                    foreach (var project in manifest.Entries.Where(e => e.DocumentType == "Project"))
                    {
                        if (!isFirst)
                            ev.Append(", ");

                        // Manifest ids are in obscured form, so each one is unobscured before it
                        // is used as the event reference.
                        ev.AppendReference(project.Name, ExportDocumentIdBase.UnobscureId(project.Id));
                        isFirst = false;
                    }

                    await eventStore.StoreAsync(ev, ct);
                }
                catch (Exception ex)
                {
                    taskLog.Verbose(ex);
                    throw;
                }
            },
            cancellationToken,
            "Export");
    }
}
