using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables
{
    /// <summary>
    /// A set of tags that can be manipulated as a group
    /// and tested against rules
    /// </summary>
    public class AvailableTags
    {
        readonly AllTags allTags;
        /// <summary>
        /// Ids of the tags the client can see; All keeps every tag so rules naming hidden tags
        /// still resolve.
        /// </summary>
        readonly ReferenceCollection availableTags;
        readonly ReferenceCollection<TagSetId> availableTagSets;

        public TenantTag[] All => allTags.All;
        public ReferenceCollection Available => availableTags;

        /// <summary>
        /// Construct a set of tags that is limited by its availability to the client.
        ///
        /// Note that we do not remove the tags or tag sets from the hallowed
        /// `All` property. Doing so would mean that when testing a TenantTag against a
        /// rule set, the actual tags in the rule set may not be included. In that case,
        /// calls to `MachineMatchesTenantTagsAndTargetTags` would always return false.
        /// Keeping the tags around ensures that a `DeploymentTag` rule set is properly
        /// tested against Tenant and Machine tags.
        /// </summary>
        /// <param name="allTags">The tags this tag set can view</param>
        /// <param name="availableTags">A set of tags the *client* can see</param>
        public AvailableTags(AllTags allTags, TenantTag[] availableTags)
        {
            this.allTags = allTags;
            // Only the tag Ids are kept here; TagsFor filters against these.
            this.availableTags = availableTags.Select(tag => tag.Id).ToReferenceCollection();
            // A tag set counts as available once any one of its tags is visible to the client.
            availableTagSets = availableTags.Select(tag => tag.CanonicalId.TagSetId).ToReferenceCollection();
        }

        /// <summary>
        /// Will attempt to retrieve a tag set id from either the Id or Name of a tag set
        /// that is available to the client.
        /// </summary>
        /// <param name="tagSetIdOrName">The tag set id or name to be tested.</param>
        /// <param name="tagSetId">The tag set id to be returned</param>
        /// <returns>True if the tag set is available to the client; otherwise False</returns>
        public bool TryGetTagSetId(TagSetIdOrName tagSetIdOrName, out TagSetId tagSetId)
        {
            tagSetId = null;
            // Both conditions are needed: the Id or name must resolve among all tags, and the
            // resolved set must have at least one visible tag.
            if (allTags.TryGetTagSetId(tagSetIdOrName.Value, out var enhancedTagSetId) &&
                availableTagSets.Contains(enhancedTagSetId))
            {
                tagSetId = enhancedTagSetId;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieves the collection of tags for a given tag set that are also available to the client
        /// </summary>
        /// <param name="setId">The tag set</param>
        public IEnumerable<TenantTag> TagsFor(TagSetId setId)
        {
            // Returns tags of the set in All order, dropping those the client cannot see; an
            // unknown set yields an empty sequence.
            return allTags.TagsOf(setId).Where(tag => availableTags.Contains(tag.Id));
        }
    }
}
