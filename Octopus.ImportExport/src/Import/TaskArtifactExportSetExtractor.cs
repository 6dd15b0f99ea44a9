/*
 * Reads an export archive that is stored as a zip artifact of an earlier server task. The task and
 * its artifacts are looked up across all space partitions inside a unit of work. The zip
 * artifact's attachment content is then returned as the stream that the base class unpacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Octopus.Core.Extensions;
using Octopus.Core.Infrastructure.UnitsOfWork;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Packages.PackageConversion.Archives;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Import;

class TaskArtifactExportSetExtractor : ExportSetExtractorBase, IExportSetExtractor
{
    readonly IAttachmentStore attachmentStore;
    readonly IUnitOfWorkExecutor unitOfWorkExecutor;
    /// <summary>
    /// Holds the task ID that was passed to the Factory delegate.
    /// </summary>
    readonly string sourceTaskId;

    public TaskArtifactExportSetExtractor(IAttachmentStore attachmentStore,
        IOctopusFileSystem fileSystem,
        IUnitOfWorkExecutor unitOfWorkExecutor,
        string sourceTaskId,
        IOctopusArchiveExtractor archiveExtractor)
        : base(fileSystem, archiveExtractor)
    {
        this.attachmentStore = attachmentStore;
        this.unitOfWorkExecutor = unitOfWorkExecutor;
        this.sourceTaskId = sourceTaskId;
    }

    public override Stream GetArchive()
    {
        // Executes the asynchronous lookup inside a unit of work and returns its stream
        // synchronously, which matches the Stream-returning override.
        return unitOfWorkExecutor.Execute(async (IDocumentStore<ServerTask, string> serverTaskDocumentStore, IDocumentStore<Artifact, string> artifactDocumentStore, CancellationToken cancellationToken) =>
        {
            var task = await serverTaskDocumentStore.ForAllSpacePartitions().GetOrNullAsync(sourceTaskId, cancellationToken);
            // Only artifacts whose file name ends in ".zip", in any letter case, are considered.
            // SingleOrDefault throws if the task has more than one of them, and gives null if it
            // has none.
            var artifact = (await artifactDocumentStore.ForAllSpacePartitions().AsReadOnly().Query().Where(a => a.ServerTaskId == task.Id).ToListAsync(cancellationToken))
                .SingleOrDefault(a => a.Filename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase));

            if (artifact == null)
            {
                throw new ControlledFailureException("Cannot find a Zip file on the selected task.");
            }

            return attachmentStore.Get(artifact.ContentAttachmentKey.Value);
        }, CancellationToken.None, "GetArchive").AsSync();
    }

    public void Cleanup(ITaskLog taskLog)
    {
    }

    /// <summary>
    /// Takes only the task ID, because the other constructor arguments are supplied when the
    /// delegate is built.
    /// </summary>
    public delegate TaskArtifactExportSetExtractor Factory(string sourceTaskId);
}
