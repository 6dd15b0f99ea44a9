/*
 * Pairs a document ID with its JSON text, which is null when the export holds no full document for
 * it.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.ImportExport.Import;

public class ExportSetFile : IExportSetFile
{
    public ExportSetFile(string documentId, string? jsonString)
    {
        DocumentId = documentId;
        JsonString = jsonString;
    }

    public string DocumentId { get; }
    public string? JsonString { get; set; }
}
