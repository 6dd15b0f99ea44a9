/*
 * Adds writing to the read-only store: ids are allocated, then documents are added, updated or
 * removed, each asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Persistence;

/// <summary>Reads and writes the documents of one type.</summary>
public interface IDocumentStore<TDocument, TKey> : IReadOnlyDocumentStore<TDocument, TKey> where TDocument : class, IId<TKey>
{
    Task<TKey> AllocateId(CancellationToken cancellationToken);

    Task Add(TDocument document, CancellationToken cancellationToken);

    Task Update(TDocument document, CancellationToken cancellationToken);

    Task Remove(TDocument document, CancellationToken cancellationToken);

    IReadOnlyDocumentStore<TDocument, TKey> AsReadOnly();

    /// <summary>
    /// These redeclare the read-only store's scoping methods with the writable return type, so a
    /// scoped store such as ForSpace(id) still offers Add, Update and Remove.
    /// </summary>
    new IDocumentStore<TDocument, TKey> ForSpace(SpaceId spaceId);

    new IDocumentStore<TDocument, TKey> ForAllSpacePartitions(string? reason = null);

    new IDocumentStore<TDocument, TKey> WithoutScoping(string reason);

    new IDocumentStore<TDocument, TKey> AsSystemRunner(string reason);

    new IDocumentStore<TDocument, TKey> AsUserWithAllPermissions(string reason);
}
