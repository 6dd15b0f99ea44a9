/*
 * Being a HashSet, it drops duplicates and keeps no order; the protected constructor lets a
 * subclass choose the comparer, as the string subclass does to ignore case. ReplaceAll empties the
 * set before adding.
 */
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>A set of references (ids or names) to other documents.</summary>
public class ReferenceCollection<T> : HashSet<T>
{
    public ReferenceCollection()
    {
    }

    public ReferenceCollection(IEnumerable<T> items) : base(items)
    {
    }

    protected ReferenceCollection(IEnumerable<T> items, IEqualityComparer<T> comparer) : base(items, comparer)
    {
    }

    public void AddRange(IEnumerable<T> items) => UnionWith(items);

    public void ReplaceAll(IEnumerable<T> items)
    {
        Clear();
        UnionWith(items);
    }
}
