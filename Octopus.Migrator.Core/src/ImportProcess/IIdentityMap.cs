using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.TinyTypes;
using System;
using System.Collections.Generic;

namespace Octopus.Migrator.Core.ImportProcess
{
    public interface IIdentityMap
    {
        /// <summary>
        /// Remaps the specified Id. If the Id is not in the map, an exception is thrown
        /// </summary>
        /// <typeparam name="TTinyType"></typeparam>
        /// <param name="spaceId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        TTinyType Remap<TTinyType>(SpaceId spaceId, TTinyType id) where TTinyType : TinyType<string>;

        /// <summary>
        /// Remaps the specified Id. If the Id is not in the map, an exception is thrown
        /// </summary>
        /// <param name="id"></param>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        string Remap(SpaceId spaceId, string id);

        /// <summary>
        /// Remaps all the Ids in the collection. If any Id is not in the map, an exception is thrown
        /// </summary>
        /// <typeparam name="TTinyType"></typeparam>
        /// <param name="spaceId"></param>
        /// <param name="ids"></param>
        void Remap(SpaceId spaceId, ICollection<string> ids);

        /// <summary>
        /// Remaps the references that are in the map and leaves those that are not
        /// </summary>
        /// <typeparam name="TTinyType"></typeparam>
        /// <param name="spaceId"></param>
        /// <param name="ids"></param>
        void Remap<TTinyType>(SpaceId spaceId, ICollection<TTinyType> ids) where TTinyType : TinyType<string>;

        /// <summary>
        /// Remaps the reference if it is in the map
        /// </summary>
        /// <typeparam name="TTinyType"></typeparam>
        /// <param name="ids"></param>
        string RemapOptional(SpaceId spaceId, string id);
        
        /// <summary>
        /// Remaps the Id if it is in the identity map, otherwise leaves it as is
        /// </summary>
        /// <typeparam name="TTinyType"></typeparam>
        /// <param name="spaceId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        TTinyType RemapOptional<TTinyType>(SpaceId spaceId, TTinyType id) where TTinyType : TinyType<string>;

        /// <summary>
        /// The int result is not specified here; the summaries above do not cover this overload.
        /// </summary>
        int RemapOptional<TTinyType>(SpaceId spaceId, ICollection<TTinyType> ids) where TTinyType : TinyType<string>;

        int RemapOptional(SpaceId spaceId, ICollection<string> ids);

        TTinyType RemapOrCurrent<TTinyType>(SpaceId spaceId, TTinyType id) where TTinyType : TinyType<string>;

        /// <summary>
        /// The name suggests the current id is returned when unmapped, but that behavior is not
        /// stated here.
        /// </summary>
        string RemapOrCurrent(SpaceId spaceId, string id);

        /// <summary>
        /// Records an attachment mapping keyed by space, source id and type.
        /// </summary>
        void MapAttachment(SpaceId spaceId, string sourceId, Type type, string destinationId);

        /// <summary>
        /// Stores a new mapping from source id (as found on the source document) to the id of the destination document when it is created
        /// </summary>
        /// <param name="sourceDocument"></param>
        /// <param name="destinationDocument"></param>
        /// <returns></returns>
        Identity AddDestinationDocument<TDocument, TKey>(IImporter<TDocument> importer, TDocument model) where TDocument : class, IId<TKey>;

        /// <summary>
        /// Identifies the existing document, if any, to create the mapping
        /// </summary>
        /// <param name="source"></param>
        /// <param name="allocator"></param>
        /// <returns></returns>
        Identity MatchImportedDocument(ImportContext context, IImporter importer, ImportedDocument source, Func<string> allocator);

        /// <summary>
        /// Takes only a prefix and returns nothing.
        /// </summary>
        void TranslateId(string prefix);

        /// <summary>
        /// Gets the identity recorded for a source document.
        /// </summary>
        Identity Lookup(ImportedDocument source);
        /// <summary>
        /// Lists every identity mapped so far.
        /// </summary>
        IEnumerable<Identity> Identities { get; }

        /// <summary>
        /// Determine is an identity exists in the import as a source, this determines if a mapping can be
        /// created for this identity to the destination instance
        /// </summary>
        /// <param name="destinationId"></param>
        /// <returns></returns>
        bool ExistsInSource(string destinationId);
    }
}
