using System;
using System.Linq;
using Octopus.Core.Persistence.Slugs;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

public static class SlugQueryExtensions
{
    /// <summary>The document with this slug, else the first with this name (names compared ignoring case).</summary>
    public static TDocument? GetBySlugOrName<TDocument>(this IReadQueryExecutor queryExecutor, string? slug, string name) where TDocument : class, INamed, IHaveSlug
    {
        var documents = queryExecutor.Query<TDocument>().ToList();
        return documents.FirstOrDefault(d => slug != null && string.Equals(d.Slug, slug, StringComparison.OrdinalIgnoreCase))
               ?? documents.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
