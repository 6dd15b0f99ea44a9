// Stand-in for Octopus.CoreUtilities (a library of the product's maker, not served): the
// collection helpers that the parts call.
using System.Collections.Generic;
using System.Linq;

namespace Octopus.CoreUtilities.Extensions;

public static class CollectionExtensionMethods
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
            collection.Add(item);
    }

    /// <summary>Adds each item that the collection does not hold yet.</summary>
    public static void AddRangeUnique<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
            if (!collection.Contains(item))
                collection.Add(item);
    }

    /// <summary>Empties the collection, then adds the items.</summary>
    public static void ReplaceAll<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        var replacements = items.ToList();
        collection.Clear();
        collection.AddRange(replacements);
    }
}
