namespace Octopus.ImportExport.Extensions;

public static class CollectionExtensionMethods
{
    /// <summary>The collection holds these items instead of its own.</summary>
    public static void ReplaceAll<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        var replacement = items.ToList();
        collection.Clear();
        foreach (var item in replacement)
            collection.Add(item);
    }

    /// <summary>The items the collection does not hold yet are added to it.</summary>
    public static void UnionWith<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items.ToList())
            if (!collection.Contains(item))
                collection.Add(item);
    }
}
