/*
 * Lets code written against EF Core's async query endings run over plain sequences. Every ending
 * first materializes the whole sequence through ToListAsync and then applies the ordinary LINQ
 * operator to the list. Even FirstOrDefaultAsync or AnyAsync therefore reads every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Extensions;

/// <summary>
/// The awaitable query endings the parts call on a document store's Query(). They take any
/// sequence, so where a file also uses EF Core's own (on IQueryable) those are chosen instead.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>Documents read from memory are not tracked for changes, so this only keeps the query as it is.</summary>
    public static IQueryable<T> AsNoTracking<T>(this IEnumerable<T> source) where T : class => source.AsQueryable();

    public static async Task<List<T>> ToListAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
    {
        // An async source is streamed with the token attached, so cancellation can stop it between
        // items.
        if (source is IAsyncEnumerable<T> asyncSource)
        {
            var list = new List<T>();
            await foreach (var item in asyncSource.WithCancellation(cancellationToken))
                list.Add(item);
            return list;
        }
        // A synchronous source checks the token once, before enumerating; it can't be stopped once
        // ToList starts.
        cancellationToken.ThrowIfCancellationRequested();
        return source.ToList();
    }

    public static async Task<T[]> ToArrayAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).ToArray();

    /// <summary>
    /// Duplicates are dropped by the set.
    /// </summary>
    public static async Task<HashSet<T>> ToHashSetAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).ToHashSet();

    /// <summary>
    /// Duplicate keys make ToDictionary throw, as in LINQ.
    /// </summary>
    public static async Task<Dictionary<TKey, T>> ToDictionaryAsync<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, CancellationToken cancellationToken = default)
        where TKey : notnull
        => (await source.ToListAsync(cancellationToken)).ToDictionary(keySelector);

    public static async Task<T?> FirstOrDefaultAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).FirstOrDefault();

    /// <summary>
    /// The predicate runs in memory over the materialized list, not in the source.
    /// </summary>
    public static async Task<T?> FirstOrDefaultAsync<T>(this IEnumerable<T> source, Func<T, bool> predicate, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).FirstOrDefault(predicate);

    /// <summary>
    /// Throws on an empty sequence, where FirstOrDefaultAsync returns default instead.
    /// </summary>
    public static async Task<T> FirstAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).First();

    /// <summary>
    /// Throws if more than one item is found; an empty sequence gives default.
    /// </summary>
    public static async Task<T?> SingleOrDefaultAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).SingleOrDefault();

    public static async Task<T?> SingleOrDefaultAsync<T>(this IEnumerable<T> source, Func<T, bool> predicate, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).SingleOrDefault(predicate);

    /// <summary>
    /// Throws unless exactly one item is found.
    /// </summary>
    public static async Task<T> SingleAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).Single();

    public static async Task<int> CountAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).Count;

    /// <summary>
    /// Counts the whole materialized list rather than stopping at the first item.
    /// </summary>
    public static async Task<bool> AnyAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken = default)
        => (await source.ToListAsync(cancellationToken)).Count > 0;
}
