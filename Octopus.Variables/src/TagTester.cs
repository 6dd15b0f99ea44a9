/*
 * Checks a set of requested tags against the available tags, grouped by tag set. Every requested
 * tag must belong to a known tag set. For each distinct tag set, at least one available tag must
 * be among the requested ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables;

public class TagTester
{
    readonly AvailableTags availableTags;

    public TagTester(AvailableTags tagsAvailable)
    {
        if (tagsAvailable == null)
            throw new ArgumentNullException(nameof(tagsAvailable));

        availableTags = tagsAvailable;
    }

    public bool AreRulesSatisfied(IReadOnlySet<TagCanonicalIdOrName> tagIdsOrNames)
    {
        var tagSetIdsFound = new HashSet<TagSetId>();
        var idsOrNames = new TagCanonicalIdOrNameSet(tagIdsOrNames);

        foreach (var idOrName in tagIdsOrNames)
        {
            // A tag from an unknown tag set fails the whole check at once.
            if (!availableTags.TryGetTagSetId(idOrName.TagSetIdOrName, out var tagSetId))
                return false;
            // Each tag set is checked only once, however many requested tags point at it.
            if (tagSetIdsFound.Add(tagSetId))
            {
                if (!availableTags.TagsFor(tagSetId).Any(tag => idsOrNames.Contains(tag)))
                    return false;
            }
        }

        return true;
    }
}
