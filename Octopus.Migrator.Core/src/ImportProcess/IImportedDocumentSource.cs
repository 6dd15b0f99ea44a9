using System.Collections.Generic;

namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// ReadDocuments, ReadAttachments and GetTaskLogLines stream data, so the whole source is never
    /// held in memory.
    /// </summary>
    public interface IImportedDocumentSource
    {
        /// <summary>
        /// Helper method to create an <see cref="ImportedDocument"/> from json. This allows us to infer the type and SourceId from the
        /// json without the consumer of the API knowing the impact of doing so.
        /// </summary>
        /// <param name="json">The json to create the <see cref="ImportedDocument"/> from</param>
        /// <returns>The imported document that represents the given json</returns>
        ImportedDocument CreateDocument(string json);
        
        /// <summary>
        /// Lazily yields documments as read from the source, so the entire source data never exists in memory at once.
        /// </summary>
        /// <returns>An enumerable of documments that represent the source input.</returns>
        IEnumerable<ImportedDocument> ReadDocuments();

        /// <summary>
        /// Lazily yields attachments as read from the source, so the entire source data never exists in memory at once.
        /// </summary>
        /// <returns>An enumerable of attachments that represent the source input.</returns>
        IEnumerable<ImportedAttachment> ReadAttachments();

        /// <summary>
        /// Lazily gets a list of server task log entries.  Once these go out of scope, they should
        /// be eligible for GC and can be disposed of.
        /// </summary>
        IEnumerable<string> GetTaskLogLines();
    }
}
