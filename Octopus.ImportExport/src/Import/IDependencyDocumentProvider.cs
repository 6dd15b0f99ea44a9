/*
 * Supplies import documents by type and key: one required document by id, or all documents of a
 * type.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.Import
{
    public interface IDependencyDocumentProvider
    {
        ImportDocument<TDocument, TKey> GetRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>;

        ImportDocument<TDocument, TKey>[] GetAll<TDocument, TKey>() where TDocument : class, IId<TKey>;
    }
}
