/*
 * Saves export outputs to a path: the zip taken from a local file, and the package references as
 * JSON text.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Export
{
    public interface IExportArtifactSaver
    {
        Task SaveExportZip(string path, string localFilePath, string logCorrelationId, CancellationToken cancellationToken);
        Task SavePackageReferences(string path, string json, ITaskLog taskLog, CancellationToken cancellationToken);
    }
}
