/*
 * Wraps a document being imported together with the id it had in the export, and rejects a
 * document whose current id still equals that original.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport
{
    public class ImportDocument<TDocument, TKey> : ExportDocument where TDocument : class, IId<TKey>
    {
        public ImportDocument(TDocument document, TKey originalId) : base(document)
        {
            OriginalId = originalId;
            // A null id passes; an id equal to originalId, e.g. both "Projects-1", throws
            // BentoIdException.
            if(document.Id is not null && document.Id.Equals(originalId))
            {
                throw new BentoIdException($"Export document {document.Id} should not have the same value as the original." +
                    " The document may need to be read from the export set again after it has been written to the database.");
            }
        }

        public TKey OriginalId { get; }
        public new TDocument Document => (TDocument)base.Document;
    }
}
