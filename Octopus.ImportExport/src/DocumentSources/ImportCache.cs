/*
 * Records which original document ids have already been imported, and the mapping produced for
 * each, kept apart by model type. ImportCache holds one per-type cache for each model type and
 * creates it the first time a mapping of that type is added or set. Lookups for a type that has
 * never been added answer false or null and create nothing. Each per-type cache picks its key
 * comparison when it is built.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ImportCache
    {
        /// <summary>
        /// Keyed by model type, so the same id value under two model types never collides.
        /// </summary>
        private readonly Dictionary<Type, IImportCacheForDocumentType> cache = new();

        public bool ContainsKey<TModel, TKey>(TKey id) => cache.ContainsKey(typeof(TModel)) && cache[typeof(TModel)].ContainsKey<TKey>(id);

        public void Add<TModel, TKey>(ImportedDocumentMapping<TModel, TKey> mapping)
            where TModel : class, IId<TKey>
        {
            // Created on first use; both Add and SetMappingForOriginalId go through this check, so
            // neither needs the other to run first.
            if (!cache.ContainsKey(typeof(TModel)))
                cache[typeof(TModel)] = new ImportCacheForDocumentType<TModel, TKey>();

            cache[typeof(TModel)].Add(mapping);
        }

        public void SetMappingForOriginalId<TModel, TKey>(TKey originalId, ImportedDocumentMapping<TModel, TKey> importedDocumentMapping)
            where TModel : class, IId<TKey>
        {
            if (!cache.ContainsKey(typeof(TModel)))
                cache[typeof(TModel)] = new ImportCacheForDocumentType<TModel, TKey>();

            cache[typeof(TModel)].SetMappingForOriginalId(originalId, importedDocumentMapping);
        }

        public IImportedDocumentMapping<TKey>? MappingForOriginalId<TModel, TKey>(TKey originalId)
        {
            // A type with no entries yet means no id of it has been seen.
            if (!cache.ContainsKey(typeof(TModel)))
                return null;

            return cache[typeof(TModel)].MappingForOriginalId<TKey>(originalId);
        }
    }

    internal partial class ImportCacheForDocumentType<TDocument, TKey> : IImportCacheForDocumentType where TDocument : class, IId<TKey>
    {
        private readonly IDictionary<TKey, IImportedDocumentMapping<TKey>> cache;

        public ImportCacheForDocumentType()
        {
            // String ids compare ordinally and ignore case, so "Abc-1" and "abc-1" find the same
            // mapping; other key types use their default equality. When TKey is string the `as`
            // cast succeeds, because the two dictionary types are then the same.
            cache = typeof(TKey) == typeof(string)
                ? new Dictionary<string, IImportedDocumentMapping<string>>(StringComparer.OrdinalIgnoreCase) as IDictionary<TKey, IImportedDocumentMapping<TKey>>
                : new Dictionary<TKey, IImportedDocumentMapping<TKey>>();
        }
    }
}
