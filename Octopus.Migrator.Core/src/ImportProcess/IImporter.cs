using System;
using System.Collections.Generic;

namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// Filter runs first, then GetKeyForSource for matching, then Import.
    /// </summary>
    public interface IImporter
    {
        /// <summary>
        /// Indicates the type imported by this importer
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Determines if the given document should be imported by this importer
        /// </summary>
        /// <param name="source">The imported document</param>
        /// <param name="context">Information about the import</param>
        /// <returns></returns>
        bool Filter(ImportedDocument source, ImportContext context);

        /// <summary>
        /// Returns the key used to identify a matching document in the destination
        /// </summary>
        /// <param name="importedDocument">The imported document</param>
        /// <param name="context">Information about the import</param>
        /// <returns>The key</returns>
        KeyAndOwner GetKeyForSource(ImportedDocument importedDocument, ImportContext context);

        /// <summary>
        /// Imports the document
        /// </summary>
        /// <param name="source">The imported document</param>
        /// <param name="context">Information about the import</param>
        void Import(ImportedDocument source, ImportContext context);

        /// <summary>
        /// Returns IDs of all sub documents associated with the destination
        /// </summary>
        /// <param name="parentIdentity">Identity mapping of the parent</param>
        /// <param name="parentSourceDocument">The source of the parent document</param>
        /// <returns></returns>
        IEnumerable<Identity> GetSubDocumentDestinationIdentities(Identity parentIdentity, ImportedDocument parentSourceDocument);
    }

    /// <summary>
    /// The in variance lets an importer of a base type serve derived document types.
    /// </summary>
    public interface IImporter<in T> : IImporter
        where T : class
    {
        /// <summary>
        /// Returns the key for the existing destination document
        /// </summary>
        /// <param name="destinationDocument">The destination document</param>
        /// <returns>The key</returns>
        string GetKeyForDestination(T destinationDocument);
    }
}
