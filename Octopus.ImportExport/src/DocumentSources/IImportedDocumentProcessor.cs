/*
 * Runs imported documents, given by original ids or by a query, through a callback that matches
 * and saves each one and returns its mapping. The results are gathered into an
 * ImportProcessingResult.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    interface IImportedDocumentProcessor
    {
        ImportProcessingResult<TModel, TKey> Process<TModel, TKey>(IReadOnlyCollection<TKey> originalIds, Func<ImportDocument<TModel, TKey>, ImportedDocumentMapping<TModel, TKey>> matchAndSaveDocument) where TModel : class, IId<TKey>;

        ImportProcessingResult<TModel, TKey> Process<TModel, TKey>(Func<IReadOnlyCollection<ImportDocument<TModel, TKey>>> query, Func<ImportDocument<TModel, TKey>, ImportedDocumentMapping<TModel, TKey>> matchAndSaveDocument) where TModel : class, IId<TKey>;

        /// <summary>
        /// The revisit variant sends cached items with their existing mapping to one callback and
        /// cache misses to another; both callbacks return mappings.
        /// </summary>
        void ProcessWithRevisit<TModel, TKey>(ImportDocument<TModel, TKey>[] items, Func<(ImportDocument<TModel, TKey> original, ImportedDocumentMapping<TModel, TKey> existing)[], ImportedDocumentMapping<TModel, TKey>[]> callbackOnRevisit, Func<ImportDocument<TModel, TKey>[], ImportedDocumentMapping<TModel, TKey>[]> callbackOnCacheMiss) where TModel : class, IId<TKey>;
    }
}
