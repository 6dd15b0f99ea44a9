using System.Collections.Generic;
using System.Linq;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

/// <summary>Reads documents of any type straight from the database, within one transaction.</summary>
public interface IRawReadQueryExecutor
{
    IQueryable<TDocument> Query<TDocument>() where TDocument : class;
    TDocument? Load<TDocument>(string id) where TDocument : class, IId<string>;
    TDocument? Load<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>;
    TDocument LoadRequired<TDocument>(string id) where TDocument : class, IId<string>;
    TDocument LoadRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>;
    List<TDocument> LoadMany<TDocument>(IEnumerable<string> ids) where TDocument : class, IId<string>;
    List<TDocument> LoadMany<TDocument, TKey>(IEnumerable<TKey> ids) where TDocument : class, IId<TKey>;
}
