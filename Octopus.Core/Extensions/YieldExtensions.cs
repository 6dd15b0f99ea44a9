using System.Collections.Generic;

namespace Octopus.Core.Extensions;

public static class YieldExtensions
{
    /// <summary>The item as a sequence of one.</summary>
    public static IEnumerable<T> Yield<T>(this T item)
    {
        yield return item;
    }
}
