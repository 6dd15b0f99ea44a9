/*
 * Tracks how documents from an import source map to the documents stored in the target. Each
 * result merges the mappings from earlier processing passes with those from the latest pass and
 * answers lookups by original id. The extension methods use those lookups to turn a list of source
 * ids into target ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Util;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    class ImportProcessingResult<TModel, TKey> where TModel : IId<TKey>
    {
        public ImportProcessingResult(IReadOnlyCollection<ImportedDocumentMapping<TModel, TKey>> previouslyProcessed, IReadOnlyCollection<ImportedDocumentMapping<TModel, TKey>> newlyProcessed)
        {
            NewlyProcessed = newlyProcessed;

            // ToDictionary throws an ArgumentException if the same OriginalId appears in both
            // lists or twice in one, so each original id may be mapped only once.
            All = previouslyProcessed.Concat(NewlyProcessed).ToDictionary(x => x.OriginalId);
        }

        public IReadOnlyCollection<ImportedDocumentMapping<TModel, TKey>> NewlyProcessed { get; }
        IDictionary<TKey, ImportedDocumentMapping<TModel, TKey>> All { get; }

        public ImportedDocumentMapping<TModel, TKey> GetMapping(TKey originalId)
        {
            // An id that was never processed is treated as an error, not a null result; call
            // HasMapping first if a miss is expected.
            if (!All.TryGetValue(originalId, out var result))
            {
                throw new InvalidOperationException($"Could not locate {originalId}");
            }

            return result;
        }

        public bool HasMapping(TKey id) => All.ContainsKey(id);
    }

    static class ImportProcessingResultExtensionMethods
    {
        // The generic constraints cannot express this for an arbitrary key type,
        // so it is restricted to string-keyed results.
        public static TOtherKey[] RemapIds<TModel, TOtherKey>(this ImportProcessingResult<TModel, string> result, IEnumerable<TOtherKey> ids) where TModel: class, IId where TOtherKey: class
        {
            // Each id is turned into a string key with ToString, looked up, and its target id
            // converted. The first id with no mapping throws, so no partial array is returned.
            return ids.Select(x => result.GetMapping(x.ToString()).TargetId.ConvertToDatabaseKeyType<TOtherKey>()).ToArray();
        }

        public static TKey[] RemapIds<TModel, TKey>(this ImportProcessingResult<TModel, TKey> result, IEnumerable<TKey> ids) where TModel : class, IId<TKey>
        {
            return ids.Select(x => result.GetMapping(x).TargetId).ToArray();
        }
    }
}
