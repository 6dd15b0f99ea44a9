using System;

namespace Octopus.Core.Util;

public static class DatabaseKeyTypeExtensions
{
    /// <summary>Turns a string id into the key type a document uses: the string itself, or a tiny type made from it.</summary>
    public static TKey ConvertToDatabaseKeyType<TKey>(this string id)
        => typeof(TKey) == typeof(string) ? (TKey)(object)id : (TKey)Activator.CreateInstance(typeof(TKey), id)!;
}
