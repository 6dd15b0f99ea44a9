namespace Octopus.Migrator.Core.ImportProcess
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Octopus.Migrator.Core.DocumentImporters;
    using Octopus.Core.Model;
    using Octopus.Core.Model.Installation;
    using Octopus.Core.Model.Spaces;
    using Octopus.Core.Persistence;
    using Octopus.Core.RelationalStorage;
    using Octopus.CoreUtilities;
    using Octopus.CoreUtilities.Extensions;
    using Octopus.Data;
    using Octopus.Data.Model;
    using Octopus.Diagnostics;
    using Octopus.Server.MessageContracts.Features.Spaces;
    using Octopus.Shared;
    using Octopus.Shared.Util;
    using Octopus.TinyTypes;

    public class IdentityMap : IIdentityMap
    {
        public const string ToBeMatchedPrefix = "$";
        readonly Dictionary<IdentityKey, List<Identity>> identities = new();
        readonly ISystemLog systemLog;
        readonly IRawReadQueryExecutor transaction;
        readonly Dictionary<SpaceId, SpaceId> sourceToDestSpaceMap;
        ILookup<IdentityKey, Identity>? sourceIdLookup;
        ILookup<IdentityKey, Identity>? sourceIdRemap;

        public IdentityMap(IRawReadQueryExecutor transaction, ISystemLog systemLog)
        {
            this.transaction = transaction;
            this.systemLog = systemLog;
            sourceToDestSpaceMap = new();
            // The default space maps to itself even when the export contains no Space document for
            // it.
            sourceToDestSpaceMap[DefaultIdentifiers.DefaultSpaceId] = DefaultIdentifiers.DefaultSpaceId;
        }

        public IEnumerable<Identity> Identities => identities.Values.SelectMany(v => v);

        /// <summary>
        /// Both lookups are built lazily from every identity, keyed by source space and source id,
        /// and are cleared whenever an identity is added or gets a source, so the next read
        /// rebuilds them.
        /// </summary>
        ILookup<IdentityKey, Identity> SourceIdLookup
        {
            get { return sourceIdLookup ??= Identities.ToLookup(i => new IdentityKey(i.SourceSpaceId, i.SourceId)); }
        }

        ILookup<IdentityKey, Identity> SourceIdRemap
        {
            get { return sourceIdRemap ??= Identities.ToLookup(i => new IdentityKey(i.SourceSpaceId, i.SourceId)); }
        }

        /// <summary>
        ///     Older releases overwrote ID's acquired at install time with the ID's from the source. Of course this
        ///     was not a great idea as all ID's from the source were never installed, but the ID's are referred to all
        ///     over the place (things like Users->UserRole, Projects->Steps etc.) Without rewriting the ID of the steps the
        ///     references in the UserRole documents would never resolve.
        ///     So we used `JSON.replace` on all source ID's, so any references were also changed. This practice is dangerous
        ///     because if we have the values "Step-1" and "Step-10" and we change "Step-1" to "Step-2", the entire string
        ///     "Step-10" becomes "Step-20". This presents and pretty significant problem.
        ///     Source ID's are no longer overwritten when the document becomes known at install, but due to the complexity of
        ///     rewriting the source
        ///     JSON we have left the strategy of doing it, when we know what the matching identity is.
        /// </summary>
        public void TranslateId(string prefix)
        {
            // The matches are copied with ToList because the loop body removes abandoned
            // identities from the dictionary, which would otherwise break the enumeration.
            foreach (var changedIdentity in Identities.Where(i =>
                         i.SourceId != null && i.SourceId.StartsWith(prefix)).ToList())
            {
                var sourceOwnerId = changedIdentity.SourceOwnerId;
                if (sourceOwnerId == null)
                {
                    throw new ArgumentNullException($"SourceOwnerId for {changedIdentity.SourceId} not set");
                }

                // Owner ids are looked up upper-cased, which is also how Remap keys its lookups,
                // so the owner must be remappable in this space or as space-agnostic data.
                var remappedOwnerId = Remap(changedIdentity.SourceSpaceId, sourceOwnerId.ToUpperInvariant(), true);

                if (remappedOwnerId == null)
                {
                    changedIdentity.DependenciesSatisfied = false;
                    systemLog.Warn("  Did not satisfy dependencies for " + sourceOwnerId + " on " + changedIdentity.SourceId);
                    continue;
                }

                // Only the owner-id segment after a dash is rewritten, matched case-insensitively;
                // e.g. with owner "Projects-1" remapped to "Projects-7", "Step-Projects-1-x"
                // becomes "Step-Projects-7-x". The owner id is used as a regex pattern unescaped.
                var destinationId = Regex.Replace(changedIdentity.SourceId, "-" + sourceOwnerId, "-" + remappedOwnerId,
                    RegexOptions.IgnoreCase);

                //see if it matches an existing identity
                var existingIdentity = Identities.FirstOrDefault(i => i.DestinationId == destinationId);
                if (existingIdentity != null)
                {
                    systemLog.VerboseFormat("  Taking over existing identity {0}", existingIdentity);
                    AssignSourceToIdentity(changedIdentity.SourceId, changedIdentity.SourceSpaceId, existingIdentity);
                    systemLog.VerboseFormat("  And abandoning {0}", changedIdentity);
                    // The abandoned identity is removed from its own key's list; the dictionary
                    // entry stays even if the list becomes empty.
                    identities[changedIdentity.Key].Remove(changedIdentity);
                    continue;
                }

                systemLog.VerboseFormat("  Updating destinationId from {0} to {1}", changedIdentity.DestinationId,
                    destinationId);
                changedIdentity.DestinationId = destinationId;
                systemLog.VerboseFormat("  Translated {0} to {1}", changedIdentity.SourceId ?? "<null>",
                    changedIdentity.DestinationId);
            }
        }

        public Identity Lookup(ImportedDocument source)
        {
            var type = source.DocumentType;
            var key = new IdentityKey(source.SourceSpaceId, source.SourceId);
            // Matching uses the source space and source id as they stand, with no upper-casing,
            // and accepts identities of the document's type or a base type.
            using var matching = SourceIdLookup[key].Where(i => i.DocumentType.IsAssignableFrom(type)).GetEnumerator();

            if (!matching.MoveNext())
            {
                // When nothing is found, this is reported as a controlled failure; finding more
                // than one match raises a general exception.
                throw new ControlledFailureException($"Did not find {source.DocumentType.Name} '{source.SourceId}'. This is probably a key collision error");
            }

            var identity = matching.Current;
            if (matching.MoveNext())
            {
                throw new Exception($"Found more than one source document {source.DocumentType.Name} with the same ID '{source.SourceId}'. Please fix it");
            }

            return identity;
        }

        public Identity MatchImportedDocument(
            ImportContext context,
            IImporter importer,
            ImportedDocument source,
            Func<string?> allocator
        )
        {
            var matching = importer.GetKeyForSource(source, context);
            var type = source.DocumentType;
            // The key's space is moved to the destination space before searching, so a Space
            // document must be matched before any document in that space.
            var key = RemapSourceSpaceToDestinationSpace(matching.Key, source.SourceId);
            if (key?.Key == null)
            {
                throw new InvalidOperationException(
                    $"Null key returned for source document type {type}, from source {source.JsonString}");
            }

            if (!identities.TryGetValue(key, out var candidates))
            {
                candidates = new(0);
            }

            using var existing = candidates.Where(i => i.DocumentType.IsAssignableFrom(type)).GetEnumerator();
            Identity gotcha;

            if (!existing.MoveNext())
            {
                // Use the key if we've been told to use it, but otherwise fallback to existing behaviour.
                string? idToUse;
                // Keys starting with the to-be-matched prefix become the destination id directly;
                // any other key gets an id from Identity.GetIdFor and the allocator.
                if (key.Key.StartsWith(ToBeMatchedPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    idToUse = key.Key;
                }
                else
                {
                    idToUse = Identity.GetIdFor(this, source, allocator);
                }

                gotcha = Identity.ForUnmatchedSourceDocument(source, new KeyAndOwner { Key = key, OwnerId = matching.OwnerId }, idToUse);
                AddIdentity(gotcha);

                // When a new space is created, its source space maps to the newly chosen id; when
                // it matches an existing space, to that space's id.
                RecordSourceToDestinationSpaceMapping(importer, source, idToUse);

                systemLog.VerboseFormat("  Identify:Add {0}", gotcha);
            }
            else
            {
                RecordSourceToDestinationSpaceMapping(importer, source, existing.Current.DestinationId);
                gotcha = existing.Current;
                if (existing.MoveNext())
                {
                    // Only the first of several matching identities is used, and the duplicates
                    // are only logged.
                    systemLog.ErrorFormat("  Matched more than one key '{0}' in database for {1}", key.Key.LimitWithEllipses(42), source.SourceId);
                }

                if (AssignSourceToIdentity(source.SourceId, source.SourceSpaceId, gotcha))
                {
                    systemLog.VerboseFormat("  Identify:Match {0} {1}", gotcha, gotcha.Name != source.Name ? " (now named '" + source.Name + "' was '" + gotcha.Name + "')" : "");
                }
                else
                {
                    // When the match already belongs to a different source document, the error is
                    // recorded and the existing identity is still returned.
                    context.Result.AddError($"Two source objects have same key '{gotcha.Key}' {gotcha.SourceId} {source.SourceId}, only the first one will be imported");
                    context.Result.AddExplanation("'Two source objects have the same key' typically happens when two artifacts or events wth the same name occur at exactly the same time. For the purposes of matching imported documents against existing documents Migrator needs a unique key but could not get one. This problem typically occurs in historical data and can safely be ignored.");
                }
            }

            // Sub-document identities are added for the returned identity whether it was matched
            // or newly created.
            foreach (var child in importer.GetSubDocumentDestinationIdentities(gotcha, source))
            {
                AddIdentity(child);
            }

            return gotcha;
        }

        /// <summary>
        /// If this is a space imported document, this may need to be mapped to
        /// an existing space.
        /// </summary>
        /// <param name="key">The identity key to map</param>
        /// <param name="sourceId">The source id for the imported document (for debugging).</param>
        /// <returns></returns>
        [return: NotNullIfNotNull("key")]
        IdentityKey? RemapSourceSpaceToDestinationSpace(IdentityKey? key, string sourceId)
        {
            // A null space means the key is not scoped to a space and is returned unchanged. The
            // null-forgiving operator assumes that callers never pass a null key.
            if (key!.SpaceId != null)
            {
                if (sourceToDestSpaceMap.TryGetValue(key.SpaceId, out var destSpaceId))
                {
                    return new(destSpaceId, key.Key);
                }

                systemLog.WarnFormat(
                    "A source document with Id: {0} and SpaceId: {1} and Key: {2} could not be imported because the source did not contain a Space document.\nsourceToDestSpaceMap entries: [{3}]",
                    sourceId,
                    key.SpaceId,
                    key.Key ?? "<null>",
                    string.Join(", ", sourceToDestSpaceMap.Select(kv => $"{kv.Key} => {kv.Value}")));
                // Any space id that has no mapping ends the import, because documents in that
                // space have no destination space.
                throw new
                    InvalidDataException($"A source document with Id {sourceId} and SpaceId: {key.SpaceId} and Key: {key.Key} could not be imported because the source did not contain a Space document. This is likely because of a partial export, which did not contain spaces.");
            }

            return key;
        }

        void RecordSourceToDestinationSpaceMapping(IImporter importer, ImportedDocument source, string? destinationId)
        {
            // If this is a space document, we need to record the mapping between the source space id and the destination space id.
            if (importer is SpaceImporter)
            {
                sourceToDestSpaceMap[source.SourceId.ToSpaceId()] = destinationId.ToSpaceId();
            }
        }

        bool AssignSourceToIdentity(string sourceId, SpaceId? sourceSpaceId, Identity identity)
        {
            // Warning: this method may race with itself. Caller must serialise calls.

            if (identity.SourceId == null)
            {
                identity.SourceId = sourceId;
                identity.SourceSpaceId = sourceSpaceId;
                // A newly assigned source id must show up in later lookups, so the cached lookups
                // are dropped here.
                sourceIdLookup = null;
                sourceIdRemap = null;
            }
            else if (identity.SourceId != sourceId || identity.SourceSpaceId != sourceSpaceId)
            {
                // Return failure if an existing identity has this key, but is associated
                // with a different ID. Typically this means that another thread successfully
                // installed a document with the same ID. Note that we do nothing here
                // if the identitiy already matches (which means one thread got ahead of another),
                // because it still means success and you can proceed importing
                return false;
            }

            return true;
        }

        public Identity? AddDestinationDocument<TDocument, TKey>(IImporter<TDocument> importer, TDocument model)
            where TDocument : class, IId<TKey>
        {
            var name = (model as INamed)?.Name;
            var space = (model as IMayHaveSpace)?.SpaceId;

            var key = importer.GetKeyForDestination(model);
            // A destination document without a key can never be matched, so it is left out of the
            // map, with a warning for every type except License.
            if (string.IsNullOrEmpty(key))
            {
                // Note: License is excluded because it doesn't belong to a space
                if (typeof(TDocument) != typeof(License))
                {
                    systemLog.WarnFormat("  Did not add '{0}' (a {1}) to identity map because it has no key", model.Id?.ToString() ?? "<null>", typeof(TDocument).Name);
                }

                return null;
            }

            var gotcha = Identity.FromDestination(space,
                key,
                transaction,
                this,
                model.Id?.ToString(),
                typeof(TDocument),
                name);
            AddIdentity(gotcha);
            return gotcha;
        }

        public void Remap(SpaceId spaceId, ICollection<string> ids)
        {
            Remap(spaceId, ids, false);
        }

        public void Remap<TTinyType>(SpaceId spaceId, ICollection<TTinyType> ids) where TTinyType : TinyType<string>
        {
            Remap(spaceId, ids, false);
        }

        public int RemapOptional<TTinyType>(SpaceId spaceId, ICollection<TTinyType> ids) where TTinyType : TinyType<string>
        {
            return Remap(spaceId, ids, true);
        }

        public int RemapOptional(SpaceId spaceId, ICollection<string> ids)
        {
            return Remap(spaceId, ids, true);
        }

        /// <summary>
        /// The collection is replaced by a set of remapped ids, so duplicates collapse and missing
        /// ids are dropped; the return value counts the ids that could not be remapped.
        /// </summary>
        int Remap<TTinyType>(SpaceId spaceId, ICollection<TTinyType> ids, bool optional) where TTinyType : TinyType<string>
        {
            var numberOfMissingId = 0;
            var remappedIds = new HashSet<TTinyType>();
            foreach (var id in ids)
            {
                var remappedId = Remap(spaceId, id, optional);
                if (remappedId != null)
                {
                    remappedIds.Add(remappedId);
                    continue;
                }

                numberOfMissingId++;
            }

            // Order is not kept, because the results pass through a HashSet before ReplaceAll.
            ids.ReplaceAll(remappedIds);
            return numberOfMissingId;
        }

        int Remap(SpaceId spaceId, ICollection<string> ids, bool optional)
        {
            var numberOfMissingId = 0;
            var remappedIds = new HashSet<string>();
            foreach (var id in ids)
            {
                var remappedId = Remap(spaceId, id, optional);
                if (remappedId != null)
                {
                    remappedIds.Add(remappedId);
                    continue;
                }

                numberOfMissingId++;
            }

            ids.ReplaceAll(remappedIds);
            return numberOfMissingId;
        }

        public TTinyType? Remap<TTinyType>(SpaceId spaceId, TTinyType? id) where TTinyType : TinyType<string>
        {
            if (id == null)
            {
                return null;
            }

            var remapped = Remap(spaceId, id.Value, false);

            if (remapped == null)
            {
                return null;
            }

            return TinyType<string>.Create<TTinyType>(remapped);
        }

        public string? Remap(SpaceId spaceId, string? id)
        {
            return Remap(spaceId, id, false);
        }

        public TTinyType? RemapOptional<TTinyType>(SpaceId spaceId, TTinyType? id) where TTinyType : TinyType<string>
        {
            if (id == null)
            {
                return null;
            }

            var remapped = RemapOptional(spaceId, id.Value);

            if (remapped == null)
            {
                return null;
            }

            return TinyType<string>.Create<TTinyType>(remapped);
        }

        public string? RemapOptional(SpaceId spaceId, string? id)
        {
            return Remap(spaceId, id, true);
        }

        public TTinyType? RemapOrCurrent<TTinyType>(SpaceId spaceId, TTinyType? id) where TTinyType : TinyType<string>
        {
            // When no mapping exists, or the identity has no destination yet, the original id is
            // returned rather than null.
            return RemapOptional(spaceId, id) ?? id;
        }

        public string? RemapOrCurrent(SpaceId spaceId, string? id)
        {
            return RemapOptional(spaceId, id) ?? id;
        }

        TTinyType? Remap<TTinyType>(SpaceId spaceId, TTinyType? id, bool optional) where TTinyType : TinyType<string>
        {
            if (id == null)
            {
                return null;
            }

            // A missing id throws unless the caller asked for an optional mapping, in which case it
            // yields null and is counted by the collection overload.
            var remapped = Remap(spaceId, id.Value, optional);

            // optional mapping
            if (remapped == null)
            {
                return null;
            }

            return TinyType<string>.Create<TTinyType>(remapped);
        }

        string? Remap(SpaceId spaceId, string? id, bool optional)
        {
            if (id == null)
            {
                return null;
            }

            // The space-scoped match is tried first; if it finds nothing, a match recorded with a
            // null space is used instead, so cluster-level records resolve from any space.
            var matching = SourceIdRemap[new(spaceId, id.ToUpperInvariant())].FirstOrDefault()
                           // Check is space agnostic remap as cluster level data might be remapped here.
                           ?? SourceIdRemap[new(null, id.ToUpperInvariant())].FirstOrDefault();

            // Optional remaps return null both when no identity exists and when the identity has
            // no destination id yet; non-optional remaps throw a different exception for each
            // case.
            if (matching == null && optional)
            {
                return null;
            }

            if (matching == null)
            {
                throw new MissingDependencyException(id);
            }

            if (matching.DestinationId == null)
            {
                if (optional)
                {
                    return null;
                }

                throw new MissingDestinationException(matching);
            }

            return matching.DestinationId;
        }

        public void MapAttachment(SpaceId? spaceId, string sourceId, Type type, string destinationId)
        {
            // The spaceId argument is not used when building the attachment identity.
            var identity = Identity.ForAttachment(type, sourceId, destinationId);
            AddIdentity(identity);
        }

        public bool ExistsInSource(string? destinationId)
        {
            // This is true only when some identity has this destination id and also has a
            // non-empty source id, meaning it was matched to a document in the export.
            return !string.IsNullOrEmpty(destinationId) &&
                   Identities.Any(i => string.Equals(i.DestinationId, destinationId) &&
                                       !string.IsNullOrEmpty(i.SourceId));
        }

        void AddIdentity(Identity identity)
        {
            if (!identities.ContainsKey(identity.Key)) identities[identity.Key] = new List<Identity>();
            identities[identity.Key].Add(identity);
            sourceIdLookup = null;
            sourceIdRemap = null;
        }
    }

    public class ImportContext
    {
        public readonly Octopus.Migrator.Core.ExportProcess.ServerMetadata ExportServerMetadata;
        public readonly IIdentityMap IdentityMap;
        public readonly ImportResult Result;
        public readonly IRawRelationalTransaction Transaction;
        public readonly ImportCommitBehavior ImportCommitBehavior;
        public readonly ExistingDocumentAction ExistingDocumentAction;
        public readonly IImportedDocumentSource Backup;
        public readonly DateTimeOffset Oldest;
        public readonly IdAllocator IdAllocator;

        public ImportContext(ImporterConfiguration configuration, IRawRelationalTransaction transaction,
            IImportedDocumentSource backup, IIdentityMap identityMap, Octopus.Migrator.Core.ExportProcess.ServerMetadata exportServerMetadata, IdAllocator idAllocator)
        {
            ExportServerMetadata = exportServerMetadata;
            IdAllocator = idAllocator;
            Transaction = transaction;
            ImportCommitBehavior = configuration.CommitBehavior;
            ExistingDocumentAction = configuration.ExistingDocumentAction;
            Oldest = configuration.Oldest;
            Backup = backup;
            IdentityMap = identityMap;
            Result = new ImportResult();
        }
    }
}
