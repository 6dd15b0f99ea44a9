/*
 * Stores export output as artifacts of the server task that is currently running. Each method
 * first creates an artifact record under the task's id, then saves content into it through the
 * artifact store.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Halibut;
using Octopus.Core.Orchestration.Artifacts;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.ImportExport.Export
{
    public sealed class ExportArtifactSaver : IExportArtifactSaver
    {
        readonly ITaskContext taskContext;
        readonly IArtifactFactory artifactFactory;
        readonly IArtifactStore artifactStore;

        public ExportArtifactSaver(ITaskContext taskContext, IArtifactFactory artifactFactory, IArtifactStore artifactStore)
        {
            this.taskContext = taskContext;
            this.artifactFactory = artifactFactory;
            this.artifactStore = artifactStore;
        }

        public async Task SaveExportZip(string path, string localFilePath, string logCorrelationId, CancellationToken cancellationToken)
        {
            // Create must complete before Save, because Save needs the artifact. The file at
            // localFilePath supplies the artifact's content.
            var artifact = await artifactFactory.Create(taskContext.TaskId.ToServerTaskId(), path, logCorrelationId, cancellationToken);
            await artifactStore.Save(artifact, localFilePath, cancellationToken);
        }

        public async Task SavePackageReferences(string path, string json, ITaskLog taskLog, CancellationToken cancellationToken)
        {
            var artifact = await artifactFactory.Create(taskContext.TaskId.ToServerTaskId(), path, taskLog.CorrelationId, cancellationToken);
            // The JSON text is wrapped as a data stream rather than read from a local file. Here
            // the correlation id comes from the given log instead of from a parameter.
            await artifactStore.Save(artifact, DataStream.FromString(json), cancellationToken);
        }
    }
}
