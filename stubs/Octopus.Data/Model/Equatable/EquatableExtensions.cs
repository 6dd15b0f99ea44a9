// Stand-in for Octopus.Data (a library of the product's maker, not served): value equality of collections, item by item.
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Data.Model.Equatable;

public static class EquatableExtensions
{
    public static bool EnumerablesEqual<T>(this IEnumerable<T>? left, IEnumerable<T>? right)
        => ReferenceEquals(left, right) || (left != null && right != null && left.SequenceEqual(right));

    public static bool DictionariesEqual<TKey, TValue>(this IDictionary<TKey, TValue>? left, IDictionary<TKey, TValue>? right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left == null || right == null || left.Count != right.Count) return false;
        return left.All(pair => right.TryGetValue(pair.Key, out var other) && EqualityComparer<TValue>.Default.Equals(pair.Value, other));
    }

    public static bool ReadOnlyDictionariesEqual<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue>? left, IReadOnlyDictionary<TKey, TValue>? right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left == null || right == null || left.Count != right.Count) return false;
        return left.All(pair => right.TryGetValue(pair.Key, out var other) && EqualityComparer<TValue>.Default.Equals(pair.Value, other));
    }
}
