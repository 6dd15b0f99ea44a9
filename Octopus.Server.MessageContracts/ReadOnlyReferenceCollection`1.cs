/*
 * Keeps a private HashSet, so duplicates collapse and callers may only count, test membership and
 * enumerate, in no set order. The protected constructor takes a set already built, letting a
 * subclass choose its comparer, as the string one does.
 */
using System.Collections;
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>A set of references that cannot be changed once made.</summary>
public class ReadOnlyReferenceCollection<T> : IReadOnlyCollection<T>
{
    readonly HashSet<T> items;

    public ReadOnlyReferenceCollection(IEnumerable<T> items) : this(new HashSet<T>(items))
    {
    }

    protected ReadOnlyReferenceCollection(HashSet<T> items)
    {
        this.items = items;
    }

    public int Count => items.Count;

    public bool Contains(T item) => items.Contains(item);

    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
