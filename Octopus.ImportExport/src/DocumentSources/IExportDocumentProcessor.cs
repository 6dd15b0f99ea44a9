/*
 * Tracks the documents collected during export. Process overloads take ids, or a query that loads
 * documents, plus a callback for documents seen for the first time; the string-keyed overloads
 * cover IId documents. Documents exposes what was gathered, and Merge combines another processor
 * with this one.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    interface IExportDocumentProcessor
    {
        ExportProcessingResult<TDocument, TKey> Process<TDocument, TKey>(TKey[] idsToProcess, Action<TDocument> logNewlyProcessed) where TDocument : class, IId<TKey>;
        ExportProcessingResult<TDocument, string> Process<TDocument>(string[] idsToProcess, Action<TDocument> logNewlyProcessed) where TDocument : class, IId;

        ExportProcessingResult<TDocument, TKey> Process<TDocument, TKey>(Func<IReadOnlyCollection<ExportDocument<TDocument, TKey>>> query, Action<TDocument> logNewlyProcessed) where TDocument : class, IId<TKey>;
        ExportProcessingResult<TDocument, string> Process<TDocument>(Func<IReadOnlyCollection<ExportDocument<TDocument>>> query, Action<TDocument> logNewlyProcessed) where TDocument : class, IId;

        /// <summary>
        /// Takes loaded items and splits them: ones seen before go to the revisit callback as
        /// pairs, and new ones go to a callback that builds their export documents.
        /// </summary>
        void ProcessWithRevisit<T>(T[] loadedItems, Action<(T, T)[]> callbackOnRevisit, Func<T[], ExportDocument<T>[]> callbackForDocumentsNotPreviouslyProcessed, Action<T> logNewlyProcessed) where T : class, IId;
        
        IReadOnlyCollection<ExportDocument> Documents { get; }
        void Merge(IExportDocumentProcessor other);
    }
}
