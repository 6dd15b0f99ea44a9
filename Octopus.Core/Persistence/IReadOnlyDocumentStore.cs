using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Persistence;

/// <summary>
/// Reads the documents of one type. A store sees every space unless it is narrowed to one with
/// ForSpace; the reasons given to the other scoping methods say why a caller steps outside the
/// usual permission checks.
/// </summary>
public interface IReadOnlyDocumentStore<TDocument, TKey> where TDocument : class, IId<TKey>
{
    Task<TDocument> GetAsync(TKey id, CancellationToken cancellationToken);

    Task<TDocument?> GetOrNullAsync(TKey id, CancellationToken cancellationToken);

    Task<IReadOnlyList<TDocument>> GetManyAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken);

    IQueryable<TDocument> Query();

    IReadOnlyDocumentStore<TDocument, TKey> ForSpace(SpaceId spaceId);

    IReadOnlyDocumentStore<TDocument, TKey> ForAllSpacePartitions(string? reason = null);

    IReadOnlyDocumentStore<TDocument, TKey> WithoutScoping(string reason);

    IReadOnlyDocumentStore<TDocument, TKey> AsSystemRunner(string reason);

    IReadOnlyDocumentStore<TDocument, TKey> AsUserWithAllPermissions(string reason);
}
