using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// A unit of work on the database: what it inserts is written only when it commits, and dropped
/// when it is disposed first.
/// </summary>
public interface IRelationalTransaction : IDisposable
{
    Task<TDocument?> LoadAsync<TDocument>(string id, CancellationToken cancellationToken) where TDocument : class, IId;

    Task InsertAsync<TDocument>(TDocument document, CancellationToken cancellationToken) where TDocument : class, IId;

    /// <summary>The documents of a type (its subtypes' included), to query.</summary>
    System.Linq.IQueryable<TDocument> Query<TDocument>() where TDocument : class;

    Task CommitAsync(CancellationToken cancellationToken);
}
