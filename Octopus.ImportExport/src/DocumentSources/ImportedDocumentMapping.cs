/*
 * Records how one imported document maps to the destination: its original id, the id of the
 * document it matched or became, and its name.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    internal class ImportedDocumentMapping<TModel, TKey> : IImportedDocumentMapping<TKey> where TModel : IId<TKey>
    {
        public ImportedDocumentMapping(TKey originalId, TModel target)
        {
            OriginalId = originalId;
            TargetId = target.Id;
            // Name stays null when the target does not implement INamed.
            if (target is INamed named)
            {
                Name = named.Name;
            }
        }

        public TKey OriginalId { get; }
        
        public TKey TargetId { get; }
        
        public string? Name { get; }
    }
}
