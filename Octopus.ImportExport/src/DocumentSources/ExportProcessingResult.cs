/*
 * Wraps the documents that ExportDocumentProcessor.Process found not yet cached, exposing them
 * unchanged as NewlyProcessed.
 */
using System.Collections.Generic;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ExportProcessingResult<TDocument, TKey>(
        IReadOnlyCollection<ExportDocument<TDocument, TKey>> newlyProcessed)
        where TDocument : class, IId<TKey>
    {
        public IReadOnlyCollection<ExportDocument<TDocument, TKey>> NewlyProcessed { get; } = newlyProcessed;
    }
}
