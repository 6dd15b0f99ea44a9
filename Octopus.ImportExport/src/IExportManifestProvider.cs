/*
 * Builds an export manifest from documents, and validates a manifest at a path, logging to a task
 * log.
 */
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport
{
    interface IExportManifestProvider
    {
        ExportManifest BuildManifest(ExportDocument[] documents);
        void ValidateManifest(string path, ExportManifest manifest, ITaskLog taskLog);
    }
}
