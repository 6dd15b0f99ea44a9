/*
 * Cache of import mappings for one document type, keyed by original id. It checks for an id, adds
 * a mapping, finds one or sets one.
 */
using System.Diagnostics.CodeAnalysis;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    interface IImportCacheForDocumentType
    {
        bool ContainsKey<TKeyToCheck>(TKeyToCheck id);
        void Add<TKeyToAdd>(IImportedDocumentMapping<TKeyToAdd> mapping);
        /// <summary>
        /// Suppresses analyzer rule CA2263 for this method only.
        /// </summary>
        [SuppressMessage("Usage", "CA2263:Prefer generic overload when type is known")]
        IImportedDocumentMapping<TKeyToFind> MappingForOriginalId<TKeyToFind>(TKeyToFind originalId);
        void SetMappingForOriginalId<TModel,TKeyToSet>(TKeyToSet originalId, ImportedDocumentMapping<TModel, TKeyToSet> importedDocumentMapping) where TModel : class, IId<TKeyToSet>;
    }
}
