/*
 * Updates the ids inside a set of export documents, logging to a task log.
 */
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Export
{
    public interface IExportDocumentIdWriter
    {
        void UpdateDocumentIds(ExportDocument[] documents, ITaskLog taskLog);
    }
}
