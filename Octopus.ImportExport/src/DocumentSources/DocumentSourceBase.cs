using System;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Base for document sources; its Insert and Update refuse any document that still holds a
    /// placeholder id.
    /// </summary>
    public abstract class DocumentSourceBase<TModel, TKey> : IDocumentSource where TModel : class, IId<TKey>
    {
        /// <summary>
        /// Serialises the whole document and throws if the placeholder GUID appears anywhere in it,
        /// listing each offending JSON line.
        /// </summary>
        protected void AssertIdsHaveBeenFixed(object document)
        {
            // This will fail if there is a GUID in the bento file
            var documentId = (document as IId)?.Id;
            var documentName = (document as INamed)?.Name ?? "unknown name";

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(document, Newtonsoft.Json.Formatting.Indented);
            // SQL Server uses upper case, PG uses lower case - this check might break at some point if Linux starts using lower case guids
            // Don't use Guid.Empty or Guid.EmptyGuid.ToString() because that's a lower case value on both platforms and the Count will be wrong
            const string guidUpper = "D4C63A85E7894C5D8C20D9297FEA1A43";
            // The match is case-sensitive, so only the upper-case form of the placeholder is
            // caught.
            if (json.Contains(guidUpper))
            {
                // Indented formatting puts each property on its own line, so the error names just
                // the lines holding the placeholder.
                var lines = json.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Contains(guidUpper))
                    .Select(x => "\t" + x.Trim());

                throw new BentoIdException($"Found unmapped Ids in document '{documentName}' {(string.IsNullOrWhiteSpace(documentId) ? string.Empty : "with Id '" + documentId + "' ")} ({document.GetType()}):{Environment.NewLine}{string.Join(Environment.NewLine, lines)}");
            }
        }

        protected void Insert<TDocument>(TDocument model, IWriteQueryExecutor writeQueryExecutor) where TDocument : class, TModel
        {
            AssertIdsHaveBeenFixed(model);
            writeQueryExecutor.Insert(model);
        }

        protected void Update<TDocument>(TDocument model, IWriteQueryExecutor writeQueryExecutor) where TDocument : class, TModel
        {
            AssertIdsHaveBeenFixed(model);
            writeQueryExecutor.Update(model);
        }
    }
}
