using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Tracks exported documents by id string so each record is loaded and logged at most once per
    /// processor.
    /// </summary>
    internal class ExportDocumentProcessor(IReadQueryExecutor queryExecutor) : IExportDocumentProcessor
    {
        readonly Dictionary<string, ExportDocument> cache = new();

        /// <summary>
        /// Snapshot copy, so callers can iterate while the cache keeps changing.
        /// </summary>
        public IReadOnlyCollection<ExportDocument> Documents => cache.Values.ToArray();

        public void Merge(IExportDocumentProcessor other)
        {
            // TryAdd keeps this processor's entry when both hold the same id, and does not throw
            // on duplicates.
            foreach (var document in other.Documents) cache.TryAdd((string)((dynamic)document.Document).Id.ToString(), document);
        }

        /// <summary>
        /// Process the documents with the supplied ids. This will return any documents that weren't previously processed and then run logging against those documents
        /// </summary>
        public ExportProcessingResult<TDocument, TKey> Process<TDocument, TKey>(
            TKey[] idsToProcess,
            Action<TDocument> logNewlyProcessed)
            where TDocument : class, IId<TKey>
        {
            // Loads every requested id, even ones already cached; the filtering happens
            // afterwards.
            return Process<TDocument, TKey>(
                query: () => queryExecutor.LoadManyRequired<TDocument, TKey>(idsToProcess).Select(x => new ExportDocument<TDocument, TKey>(x)).ToArray(),
                logNewlyProcessed);
        }
        
        public ExportProcessingResult<TDocument, string> Process<TDocument>(
            string[] idsToProcess,
            Action<TDocument> logNewlyProcessed)
            where TDocument : class, IId
        {
            return Process<TDocument, string>(idsToProcess, logNewlyProcessed);
        }
        
        /// <summary>
        /// This will run the query to get the documents, then find which ones haven't been processed yet, and then run logging those documents
        /// </summary>
        public ExportProcessingResult<TDocument, TKey> Process<TDocument, TKey>(
            Func<IReadOnlyCollection<ExportDocument<TDocument, TKey>>> query,
            Action<TDocument> logNewlyProcessed)
            where TDocument : class, IId<TKey>
        {
            // Compares by OriginalId but stores by Document.Id below; these must stringify the
            // same or a document could be processed again.
            var newlyProcessed = query()
                .Where(d => !cache.ContainsKey(d.OriginalId.ToString()))
                .ToList();

            foreach (var document in newlyProcessed)
            {
                logNewlyProcessed(document.Document);
                // Add throws if the query returns the same id twice in one batch, since the filter
                // above ran before any of them were cached.
                cache.Add(document.Document.Id.ToString(), document);
            }

            return new ExportProcessingResult<TDocument, TKey>(newlyProcessed);
        }
        
        public ExportProcessingResult<TDocument, string> Process<TDocument>(
            Func<IReadOnlyCollection<ExportDocument<TDocument>>> query,
            Action<TDocument> logNewlyProcessed)
            where TDocument : class, IId
        {
            return Process<TDocument, string>(query, logNewlyProcessed);
        }

        /// <summary>
        /// Infrequently there is a situation where we want to process a set of records, and then reprocess
        /// those same records if we identify a new link to them.  
        /// </summary>
        /// <remarks>
        /// This is useful to process a project many times because it may link to a feed,
        /// git credential, or a project group that we haven't identified yet.
        /// </remarks>
        public void ProcessWithRevisit<T>(T[] loadedItems, 
            Action<(T, T)[]> callbackOnRevisit,
            Func<T[], ExportDocument<T>[]> callbackForDocumentsNotPreviouslyProcessed, 
            Action<T> logNewlyProcessed) where T : class, IId
        {
            // Splits the batch on what was cached before this call; both lists are built before
            // the cache changes below.
            var notYetProcessed = loadedItems.Where(loadedItem => !cache.ContainsKey(loadedItem.Id)).ToArray();
            var revisited = loadedItems.Where(loadedItem => cache.ContainsKey(loadedItem.Id)).ToArray();

            if (revisited.Any())
            {
                callbackOnRevisit(revisited.Select(loadedItem =>
                {
                    // A revisit must compare two different instances (fresh load versus cached),
                    // otherwise the callback would see no new links.
                    if(loadedItem == (T)cache[loadedItem.Id].Document)
                        throw new InvalidOperationException("The loaded item should NOT be the same as the document instance being revisited.");
                    return (loadedItem, (T)cache[loadedItem.Id].Document);
                }).ToArray());
            }
            
            foreach (var t in notYetProcessed)
            {
                // Cached before the callback runs, so recursive processing that reaches these
                // items treats them as revisits and does not add them twice.
                cache.Add(t.Id, new ExportDocument<T>(t));
            }

            var newlyProcessed = callbackForDocumentsNotPreviouslyProcessed(notYetProcessed);
            foreach (var document in newlyProcessed)
            {
                logNewlyProcessed(document.Document);
            }
        }
    }
}
