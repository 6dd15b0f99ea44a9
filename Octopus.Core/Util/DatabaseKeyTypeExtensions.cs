using System;
using System.Linq;
using Octopus.Core.Persistence;

namespace Octopus.Core.Util;

public static class DatabaseKeyTypeExtensions
{
    /// <summary>
    /// Turns a string id into the key type a document uses: the string itself, or a tiny type made
    /// from it (for an abstract id type, its database id).
    /// </summary>
    public static TKey ConvertToDatabaseKeyType<TKey>(this string id)
    {
        if (typeof(TKey) == typeof(string))
            return (TKey)(object)id;
        var concrete = typeof(TKey).IsAbstract
            ? typeof(TKey).Assembly.GetTypes().First(t => !t.IsAbstract && typeof(TKey).IsAssignableFrom(t) && typeof(IDatabaseId).IsAssignableFrom(t))
            : typeof(TKey);
        return (TKey)Activator.CreateInstance(concrete, id)!;
    }
}
