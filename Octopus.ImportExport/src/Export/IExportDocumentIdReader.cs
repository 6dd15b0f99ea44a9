/*
 * Scans the ids found in a set of export documents, logging through an ILog.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Export
{
    public interface IExportDocumentIdReader
    {
        void ScanDocumentsIds(ExportDocument[] documents, ILog logger);
    }
}
