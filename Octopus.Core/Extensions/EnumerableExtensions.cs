using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Core.Extensions;

public static class EnumerableExtensions
{
    /// <summary>The items, enumerated once, as a read-only array.</summary>
    public static IReadOnlyList<T> ToReadOnlyArray<T>(this IEnumerable<T> source) => Array.AsReadOnly(source.ToArray());
}
