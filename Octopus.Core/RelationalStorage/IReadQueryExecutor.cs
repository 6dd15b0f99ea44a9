/*
 * Reads documents through a queryable or by typed key, where the key type comes from the
 * document's IId.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

/// <summary>Reads documents of any type within one unit of work.</summary>
public interface IReadQueryExecutor
{
    IQueryable<TDocument> Query<TDocument>() where TDocument : class;
    /// <summary>
    /// Returns null when no document has the id.
    /// </summary>
    TDocument? Load<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>;
    TDocument LoadRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>;
    List<TDocument> LoadManyRequired<TDocument, TKey>(IEnumerable<TKey> ids) where TDocument : class, IId<TKey>;
}
