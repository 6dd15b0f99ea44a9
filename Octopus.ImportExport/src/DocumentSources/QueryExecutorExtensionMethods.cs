using Octopus.Core.Persistence.Slugs;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources;

/// <summary>The document sources' reads by slug or name, of documents keyed by a plain string id, and a delete by id.</summary>
public static class QueryExecutorExtensionMethods
{
    /// <summary>The document with this slug, else the first with this name (names compared ignoring case).</summary>
    public static TDocument? GetBySlugOrName<TDocument>(this IReadQueryExecutor queryExecutor, string? slug, string name) where TDocument : class, INamed, IHaveSlug
    {
        var documents = queryExecutor.Query<TDocument>().ToList();
        return documents.FirstOrDefault(d => slug != null && string.Equals(d.Slug, slug, StringComparison.OrdinalIgnoreCase))
               ?? documents.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static TDocument? Load<TDocument>(this IReadQueryExecutor queryExecutor, string id) where TDocument : class, IId
        => queryExecutor.Load<TDocument, string>(id);

    public static TDocument LoadRequired<TDocument>(this IReadQueryExecutor queryExecutor, string id) where TDocument : class, IId
        => queryExecutor.LoadRequired<TDocument, string>(id);

    public static IQueryable<TDocument> Query<TDocument, TKey>(this IReadQueryExecutor queryExecutor) where TDocument : class, IId<TKey>
        => queryExecutor.Query<TDocument>();

    /// <summary>Deletes the document of this id, if there is one.</summary>
    public static void Delete<TDocument, TKey>(this IWriteQueryExecutor queryExecutor, TKey id) where TDocument : class, IId<TKey>
    {
        if (queryExecutor.Load<TDocument, TKey>(id) is { } document)
            queryExecutor.Delete(document);
    }
}
