/*
 * Wraps a case-insensitive set of tag ids or canonical names. It answers whether a tenant tag
 * matches either the tag's Id or its canonical name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables;

public class TagCanonicalIdOrNameSet
{
    static readonly Comparer EqualityComparer = new();
    readonly HashSet<string> set;

    public TagCanonicalIdOrNameSet(IEnumerable<string> idsOrNames)
    {
        // Entries that differ only in case collapse into one.
        set = idsOrNames.ToHashSet(EqualityComparer);
    }

    public TagCanonicalIdOrNameSet(IEnumerable<TagCanonicalIdOrName> idsOrNames)
        : this(idsOrNames.Select(t => t.Value))
    {
    }

    public bool Contains(TenantTag tag)
    {
        return set.Contains(tag.Id) || set.Contains(tag.CanonicalName.Value);
    }

    public class Comparer : IEqualityComparer<string>
    {
        public bool Equals(string? first, string? second)
        {
            if (first == null && second == null)
                return true;
            if (first == null || second == null)
                return false;
            return first.Equals(second, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            // Upper-casing lets strings that are equal under OrdinalIgnoreCase hash alike. For
            // example, "Env/Prod" and "env/prod" both hash as "ENV/PROD".
            return obj.ToUpper().GetHashCode();
        }
    }
}
