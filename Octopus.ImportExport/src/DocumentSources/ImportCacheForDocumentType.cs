/*
 * Holds one document type's imported-document mappings, keyed by original id. Each generic method
 * casts its key through object to the cache's own TKey, so a caller passing a key of another type
 * gets an InvalidCastException instead of a silent miss.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// The cache's members; ImportCache hands each type's cache keys of that type's own TKey.
    /// </summary>
    internal partial class ImportCacheForDocumentType<TDocument, TKey>
    {
        public bool ContainsKey<TKeyToCheck>(TKeyToCheck id) => cache.ContainsKey((TKey)(object)id!);

        public void Add<TKeyToAdd>(IImportedDocumentMapping<TKeyToAdd> mapping)
            => cache.Add((TKey)(object)mapping.OriginalId!, (IImportedDocumentMapping<TKey>)mapping);

        /// <summary>
        /// Returns null when no mapping was stored for that original id.
        /// </summary>
        public IImportedDocumentMapping<TKeyToFind> MappingForOriginalId<TKeyToFind>(TKeyToFind originalId)
            => cache.TryGetValue((TKey)(object)originalId!, out var mapping) ? (IImportedDocumentMapping<TKeyToFind>)mapping : null;

        public void SetMappingForOriginalId<TModel, TKeyToSet>(TKeyToSet originalId, ImportedDocumentMapping<TModel, TKeyToSet> importedDocumentMapping) where TModel : class, IId<TKeyToSet>
            => cache[(TKey)(object)originalId!] = (IImportedDocumentMapping<TKey>)importedDocumentMapping;
    }
}
