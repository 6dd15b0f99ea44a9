using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence;

/// <summary>
/// A document store kept in memory (SQL Server is not here). It holds the documents of TDocument
/// and of the types derived from it; narrowed with ForSpace, it sees only the documents of that
/// space and those that belong to none. Documents are kept as given, not copied. Given the domain
/// event publisher, it hands on the domain events that a server task it adds or updates has raised.
/// </summary>
public class InMemoryDocumentStore<TDocument, TKey> : IDocumentStore<TDocument, TKey> where TDocument : class, IId<TKey>
{
    readonly InMemoryDocumentStorage storage;
    readonly SpaceId? spaceId;
    readonly IDomainEventPublisher? domainEventPublisher;

    public InMemoryDocumentStore(InMemoryDocumentStorage storage) : this(storage, null, null)
    {
    }

    public InMemoryDocumentStore(InMemoryDocumentStorage storage, IDomainEventPublisher domainEventPublisher) : this(storage, null, domainEventPublisher)
    {
    }

    InMemoryDocumentStore(InMemoryDocumentStorage storage, SpaceId? spaceId, IDomainEventPublisher? domainEventPublisher)
    {
        this.storage = storage;
        this.spaceId = spaceId;
        this.domainEventPublisher = domainEventPublisher;
    }

    IEnumerable<TDocument> Documents => storage.TablesOf(typeof(TDocument)).SelectMany(t => t.Values).Cast<TDocument>().Where(InScope);

    bool InScope(TDocument document)
        => spaceId == null || document is not IMayHaveSpace mayHaveSpace || mayHaveSpace.SpaceId == null || mayHaveSpace.SpaceId == spaceId;

    static string Key(TKey id) => id?.ToString() ?? throw new ArgumentNullException(nameof(id));

    public Task<TDocument> GetAsync(TKey id, CancellationToken cancellationToken)
        => Task.FromResult(Find(id) ?? throw new EntityNotFoundException($"The {typeof(TDocument).Name} '{id}' was not found."));

    public Task<TDocument?> GetOrNullAsync(TKey id, CancellationToken cancellationToken) => Task.FromResult(Find(id));

    /// <summary>Each document found once, as a database reads the rows of the ids asked for; ids not found are left out.</summary>
    public Task<IReadOnlyList<TDocument>> GetManyAsync(IEnumerable<TKey> ids, CancellationToken cancellationToken)
        => Task.FromResult<IReadOnlyList<TDocument>>(ids.Distinct().Select(Find).OfType<TDocument>().ToList());

    TDocument? Find(TKey id)
    {
        foreach (var table in storage.TablesOf(typeof(TDocument)))
            if (table.TryGetValue(Key(id), out var document) && InScope((TDocument)document))
                return (TDocument)document;
        return null;
    }

    public IQueryable<TDocument> Query() => Documents.ToList().AsQueryable();

    public Task<TKey> AllocateId(CancellationToken cancellationToken)
        => Task.FromResult((TKey)new IdAllocator(storage).AllocateId(typeof(TDocument), typeof(TKey)));

    public async Task Add(TDocument document, CancellationToken cancellationToken)
    {
        if (Find(document.Id) != null || !storage.Table(document.GetType()).TryAdd(Key(document.Id), document))
            throw new InvalidOperationException($"A {typeof(TDocument).Name} with the id '{document.Id}' already exists.");
        await PublishDomainEvents(document, cancellationToken);
    }

    public async Task Update(TDocument document, CancellationToken cancellationToken)
    {
        var stored = Find(document.Id) ?? throw new EntityNotFoundException($"The {typeof(TDocument).Name} '{document.Id}' was not found.");
        storage.Table(stored.GetType()).TryRemove(Key(document.Id), out _);
        storage.Table(document.GetType())[Key(document.Id)] = document;
        await PublishDomainEvents(document, cancellationToken);
    }

    async Task PublishDomainEvents(TDocument document, CancellationToken cancellationToken)
    {
        if (domainEventPublisher != null && document is ServerTask task)
            await domainEventPublisher.PublishEach(task.TakeDomainEvents(), cancellationToken);
    }

    public Task Remove(TDocument document, CancellationToken cancellationToken)
    {
        if (Find(document.Id) is { } stored)
            storage.Table(stored.GetType()).TryRemove(Key(document.Id), out _);
        return Task.CompletedTask;
    }

    public IReadOnlyDocumentStore<TDocument, TKey> AsReadOnly() => this;

    public IDocumentStore<TDocument, TKey> ForSpace(SpaceId spaceId) => new InMemoryDocumentStore<TDocument, TKey>(storage, spaceId, domainEventPublisher);

    public IDocumentStore<TDocument, TKey> ForAllSpacePartitions(string? reason = null) => new InMemoryDocumentStore<TDocument, TKey>(storage, null, domainEventPublisher);

    // There are no user permissions to check in memory: these keep the store's space scope as it is.
    public IDocumentStore<TDocument, TKey> WithoutScoping(string reason) => this;

    public IDocumentStore<TDocument, TKey> AsSystemRunner(string reason) => this;

    public IDocumentStore<TDocument, TKey> AsUserWithAllPermissions(string reason) => this;

    IReadOnlyDocumentStore<TDocument, TKey> IReadOnlyDocumentStore<TDocument, TKey>.ForSpace(SpaceId spaceId) => ForSpace(spaceId);

    IReadOnlyDocumentStore<TDocument, TKey> IReadOnlyDocumentStore<TDocument, TKey>.ForAllSpacePartitions(string? reason) => ForAllSpacePartitions(reason);

    IReadOnlyDocumentStore<TDocument, TKey> IReadOnlyDocumentStore<TDocument, TKey>.WithoutScoping(string reason) => this;

    IReadOnlyDocumentStore<TDocument, TKey> IReadOnlyDocumentStore<TDocument, TKey>.AsSystemRunner(string reason) => this;

    IReadOnlyDocumentStore<TDocument, TKey> IReadOnlyDocumentStore<TDocument, TKey>.AsUserWithAllPermissions(string reason) => this;
}
