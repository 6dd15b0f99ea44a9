/*
 * Holds a set of scope strings that is kept sorted and has no duplicates. Because of this, two
 * values built from the same strings in any order compare equal and hash alike. Every constructor
 * passes its input through Add. Add drops null and empty strings and inserts each new string at
 * its sorted position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Variables;

public class ScopeValue : IReadOnlyCollection<string>, IEquatable<ScopeValue>
{
    readonly List<string> items = new List<string>();

    [Obsolete("For persistence only")]
    public ScopeValue()
    {
    }

    public ScopeValue(string value)
    {
        items.Capacity = 1;
        Add(value);
    }

    public ScopeValue(string value, params string[] additionalValues)
    {
        // Capacity is only a hint: skipped duplicates or empty strings can leave it larger than
        // Count.
        items.Capacity = 1 + additionalValues.Length;
        Add(value);
        foreach (var x in additionalValues)
            Add(x);
    }

    public ScopeValue(IEnumerable<string> source)
    {
        // Sets the capacity only when the count is known up front, so the source is not enumerated
        // twice.
        if (source is IReadOnlyCollection<string> readOnly)
        {
            items.Capacity = readOnly.Count;
        }

        foreach (var x in source)
            Add(x);
    }

    public int Count => items.Count;

    void Add(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return;

        // A negative result is the complement of the insertion point. For example, searching
        // ["a","c"] for "b" returns ~1, so ~index inserts "b" at position 1.
        int index = items.BinarySearch(value);
        if (index >= 0)
            return;

        items.Insert(~index, value);
    }

    public static implicit operator ScopeValue(string value)
    {
        return new ScopeValue(value);
    }

    public IEnumerator<string> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool Equals(ScopeValue? other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // An ordered comparison is valid because Add keeps both lists sorted.
        return items.SequenceEqual(other.items);
    }

    public override bool Equals(object? obj)
    {
        return obj is ScopeValue other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashes the items in sorted order, which matches what Equals compares.
        var hash = new HashCode();
        foreach (var item in items)
            hash.Add(item);
        return hash.ToHashCode();
    }
}
