using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables
{
    /// <summary>
    /// Indexes a fixed tag list by tag set; later changes to the array passed in are not reflected
    /// in the lookups.
    /// </summary>
    public class AllTags
    {
        readonly Dictionary<string, TagSetId> tagSetIdentifiers;
        readonly ILookup<TagSetId, TenantTag> tagsBySetId;

        /// <summary>
        /// Construct a collection of all tag sets and their tags, without regard for whether or not
        /// they are visible to any particular client.
        /// </summary>
        public AllTags(TenantTag[] tags)
        {
            All = tags;
            tagSetIdentifiers = BuildTagSetIdentifierLookup(tags);
            tagsBySetId = tags.ToLookup(tag => tag.CanonicalId.TagSetId);
        }

        /// <summary>
        /// A tag set is reachable by its Id and by its name; both keys map to the same TagSetId,
        /// and a later tag simply overwrites an earlier entry.
        /// </summary>
        static Dictionary<string, TagSetId> BuildTagSetIdentifierLookup(IEnumerable<TenantTag> tags)
        {
            // If both a tag set name and Id are the same, it does not matter which value is used,
            // as we will end up testing against the same set of tags, that is why the code below 
            // is written as: lookup[name] = setId, lookup[id] = setId, as opposed to a rejection
            // of duplicates.
            var setIdentifierLookup = new Dictionary<string, TagSetId>();
            foreach (var tag in tags)
            {
                var tagSetId = tag.CanonicalId.TagSetId;
                setIdentifierLookup[tagSetId.Value] = tagSetId;
                setIdentifierLookup[tag.CanonicalName.TagSetName.Value] = tagSetId;
            }

            return setIdentifierLookup;
        }

        public TenantTag[] All { get; }

        /// <summary>
        /// Accepts either a tag set Id or a tag set name; on a miss the out value is null and false
        /// is returned.
        /// </summary>
        public bool TryGetTagSetId(string tagSetIdOrName, out TagSetId tagSetId)
        {
            tagSetId = null;
            if (tagSetIdentifiers.TryGetValue(tagSetIdOrName, out var enhancedTagSetId))
            {
                tagSetId = enhancedTagSetId;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An ILookup returns an empty sequence for an unknown set Id rather than throwing.
        /// </summary>
        public IEnumerable<TenantTag> TagsOf(TagSetId setId)
        {
            return tagsBySetId[setId];
        }
    }
}
