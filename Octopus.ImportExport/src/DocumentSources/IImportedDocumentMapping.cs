/*
 * Pairs a document's original id with its target id; TKey is covariant.
 */
namespace Octopus.ImportExport.DocumentSources
{
    interface IImportedDocumentMapping<out TKey>
    {
        TKey OriginalId { get; }
        TKey TargetId { get; }
    }
}
