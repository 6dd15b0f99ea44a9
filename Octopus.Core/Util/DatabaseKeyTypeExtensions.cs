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
        return (TKey)Activator.CreateInstance(typeof(TKey).ToDatabaseKeyType(), id)!;
    }

    /// <summary>The type a key is made as: the key type itself, or for an abstract id type, its database id.</summary>
    public static Type ToDatabaseKeyType(this Type keyType)
        => keyType.IsAbstract ? keyType.Assembly.GetTypes().First(t => !t.IsAbstract && keyType.IsAssignableFrom(t) && typeof(IDatabaseId).IsAssignableFrom(t)) : keyType;
}
