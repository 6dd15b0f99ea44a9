/*
 * Wraps an exported object together with its runtime type and export mode, and the generic
 * subclasses add typed access plus the id captured at construction. The base constructor records
 * the document's runtime type and defaults to a full export, which ExportDocumentShell switches to
 * partial. When ExportModelDocument is set, BuildManifest reads the entry id from it instead of
 * from Document.
 */
using System;
using Octopus.Data.Model;

namespace Octopus.ImportExport
{
    public abstract class ExportDocument
    {
        protected ExportDocument(object document)
        {
            Document = document;
            // A null document throws here, so every wrapper needs a real object.
            DocumentType = Document.GetType();
            ExportType = ExportType.FullDocument;
        }

        public Type DocumentType { get; protected set; }
        public object Document { get; protected set; }
        public ExportType ExportType { get; set; }
        public object? ExportModelDocument { get; set; }
    }

    public class ExportDocumentShell<T> : ExportDocument<T>
        where T : class, IId
    {
        public ExportDocumentShell(T document) : base(document)
        {
            ExportType = ExportType.PartialDocument;
        }
    }

    public class ExportDocument<TDocument> : ExportDocument<TDocument, string> where TDocument : class, IId
    {
        public ExportDocument(TDocument document) : base(document)
        {
        }
    }
    
    public class ExportDocument<TDocument, TKey> : ExportDocument where TDocument : class, IId<TKey>
    {
        public ExportDocument(TDocument document) : base(document)
        {
            // The id is copied at construction, so a later change to the document's Id does not
            // change OriginalId.
            OriginalId = document.Id;
        }
        
        public TKey OriginalId { get; }
        public new TDocument Document => (TDocument)base.Document;
    }
}
