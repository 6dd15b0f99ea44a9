/*
 * Imports documents of one model type in batches and remembers, per processor instance, which
 * original ids have already been handled. Each batch skips ids already in ImportCache, passes the
 * rest to a caller-supplied match-and-save callback, records the returned mappings in the cache,
 * then calls SaveChanges once. Process reports earlier mappings apart from new ones, while
 * ProcessWithRevisit hands already-seen items back to a separate callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Persistence.Database;
using Octopus.Data.Model;
using Octopus.ImportExport.Import;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ImportedDocumentProcessor : IImportedDocumentProcessor
    {
        private readonly IDependencyDocumentProvider documentProvider;
        private readonly OctopusDbContext octopusDbContext;

        private readonly ImportCache cache = new();

        public ImportedDocumentProcessor(IDependencyDocumentProvider documentProvider, OctopusDbContext octopusDbContext)
        {
            this.documentProvider = documentProvider;
            this.octopusDbContext = octopusDbContext;
        }

        public ImportProcessingResult<TModel, TKey> Process<TModel, TKey>(IReadOnlyCollection<TKey> originalIds, Func<ImportDocument<TModel, TKey>, ImportedDocumentMapping<TModel, TKey>> matchAndSaveDocument) where TModel : class, IId<TKey>
        {
            // Only ids missing from the cache are fetched with GetRequired, so asking again for an
            // imported id neither reloads nor re-saves it.
            var notYetProcessedIds = originalIds.Where(i => !cache.ContainsKey<TModel, TKey>(i)).ToHashSet();
            var allImportDocuments = notYetProcessedIds.Select(d => documentProvider.GetRequired<TModel, TKey>(d)).ToArray();

            return ProcessIdsNotInCache(matchAndSaveDocument, allImportDocuments, notYetProcessedIds, originalIds.ToHashSet());
        }

        public ImportProcessingResult<TModel, TKey> Process<TModel, TKey>(Func<IReadOnlyCollection<ImportDocument<TModel, TKey>>> query, Func<ImportDocument<TModel, TKey>, ImportedDocumentMapping<TModel, TKey>> matchAndSaveDocument) where TModel : class, IId<TKey>
        {
            var allExistingImportDocuments = query();

            // Built as a set, so documents sharing an original id are counted once when splitting
            // cached from uncached ids.
            var originalIds = allExistingImportDocuments.Select(x => x.OriginalId).ToHashSet();

            var notYetProcessedIds = originalIds.Where(i => !cache.ContainsKey<TModel, TKey>(i)).ToHashSet();

            return ProcessIdsNotInCache(matchAndSaveDocument, allExistingImportDocuments, notYetProcessedIds, originalIds);
        }

        private ImportProcessingResult<TModel, TKey> ProcessIdsNotInCache<TModel, TKey>(
            Func<ImportDocument<TModel, TKey>, ImportedDocumentMapping<TModel, TKey>> matchAndSaveDocument,
            IReadOnlyCollection<ImportDocument<TModel, TKey>> allImportDocuments,
            HashSet<TKey> originalIdsNotInCache,
            HashSet<TKey> originalIds)
            where TModel : class, IId<TKey>
        {
            // The filter keeps cached documents from reaching the callback. Two query documents
            // with the same uncached original id would both be passed on.
            var result = allImportDocuments
                .Where(d => originalIdsNotInCache.Contains(d.OriginalId))
                .Select(matchAndSaveDocument)
                .ToArray();

            foreach (var importedDocumentMapping in result)
            {
                // Recording each mapping makes later Process calls treat these ids as done.
                cache.Add(importedDocumentMapping);
            }

            // A single SaveChanges follows every callback in the batch, so changes the callbacks
            // made are committed together.
            octopusDbContext.SaveChanges();

            // Earlier mappings come first and this batch's results second. For example, if ids {A,
            // B} are requested and A is already cached, this gives [A's cached mapping] and [B's
            // new mapping].
            return new ImportProcessingResult<TModel, TKey>(
                originalIds.Except(originalIdsNotInCache).Select(originalId => (ImportedDocumentMapping<TModel, TKey>)cache.MappingForOriginalId<TModel, TKey>(originalId)!).ToArray(),
                result);
        }

        public void ProcessWithRevisit<TModel, TKey>(
            ImportDocument<TModel, TKey>[] items,
            Func<(ImportDocument<TModel, TKey> original, ImportedDocumentMapping<TModel, TKey> existing)[], ImportedDocumentMapping<TModel, TKey>[]> callbackOnRevisit,
            Func<ImportDocument<TModel, TKey>[], ImportedDocumentMapping<TModel, TKey>[]> callbackOnCacheMiss) where TModel : class, IId<TKey>
        {
            // Items are split by the same cache check: misses go to callbackOnCacheMiss, and
            // revisits go to callbackOnRevisit together with their cached mapping.
            var allCacheMisses = items.Where(x => !cache.ContainsKey<TModel, TKey>(x.OriginalId)).ToArray();
            var allRevisits = items.Where(x => cache.ContainsKey<TModel, TKey>(x.OriginalId)).ToArray();

            // The revisit callback is skipped when nothing was cached, but the miss callback below
            // always runs, even with an empty array.
            if (allRevisits.Any())
                callbackOnRevisit(
                    allRevisits.Select(x => (x, (ImportedDocumentMapping<TModel, TKey>)cache.MappingForOriginalId<TModel, TKey>(x.OriginalId)!)).ToArray());

            foreach (var importedDocumentMapping in callbackOnCacheMiss(allCacheMisses))
            {
                // Results are stored by each mapping's own OriginalId through
                // SetMappingForOriginalId, not through Add as in Process.
                cache.SetMappingForOriginalId(importedDocumentMapping.OriginalId, importedDocumentMapping);
            }

            octopusDbContext.SaveChanges();
        }
    }
}
