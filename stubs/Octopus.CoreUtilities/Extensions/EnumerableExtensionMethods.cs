// Stand-in for Octopus.CoreUtilities (a library of the product's maker, not served): the
// sequence helpers that the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.CoreUtilities.Extensions;

public static class EnumerableExtensionMethods
{
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class
        => source.Where(item => item != null)!;

    public static IEnumerable<string> WhereNotNullOrEmpty(this IEnumerable<string?> source)
        => source.Where(item => !string.IsNullOrEmpty(item))!;

    public static bool None<T>(this IEnumerable<T> source) => !source.Any();

    public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate) => !source.Any(predicate);

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source == null || !source.Any();

    public static string StringJoin(this IEnumerable<string?> source, string separator) => string.Join(separator, source);

    /// <summary>Each item in single quotes, joined by ", ": 'a', 'b'.</summary>
    public static string ToSingleQuotedCommaSeperated(this IEnumerable<string?> source)
        => string.Join(", ", source.Select(item => $"'{item}'"));
}
