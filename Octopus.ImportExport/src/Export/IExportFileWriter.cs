/*
 * Writes export documents through a serializer and manifest, using a date stamp, with task logging
 * and cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Export
{
    public interface IExportFileWriter
    {
        Task ExportDocuments(ExportSerializer exporter, ExportManifest manifest, string dateStamp, ITaskLog taskLog, CancellationToken cancellationToken);
    }
}
