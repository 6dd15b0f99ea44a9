using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Shared.Util;

public static class EnumerableExtensions
{
    /// <summary>The items as prose: "a", "a and b", "a, b and c".</summary>
    public static string AndList(this IEnumerable<string> items)
    {
        var list = items.ToList();
        return list.Count <= 1 ? string.Concat(list) : string.Join(", ", list.Take(list.Count - 1)) + " and " + list[^1];
    }

    /// <summary>
    /// Consecutive batches of at most blockSize items, in order; the last may be shorter.
    /// </summary>
    public static IEnumerable<T[]> BatchWithBlockSize<T>(this IEnumerable<T> source, int blockSize)
        => source.Chunk(blockSize);

    public static string CommaSeparate(this IEnumerable<string> items) => string.Join(", ", items);

    public static string NewLineSeparate(this IEnumerable<string> items) => string.Join(Environment.NewLine, items);
}
