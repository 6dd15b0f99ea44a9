/*
 * Reads and writes documents directly in the shared in-memory storage, so each write is seen at
 * once. Reads search every table that TablesOf gives for the requested type and filter them
 * through InScope. Writes use the table of the document's runtime type, keyed by its Id as text.
 */
using System;
using Autofac;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// The query executor over the documents kept in memory (SQL Server is not here). Narrowed to a
/// space partition, it sees only the documents of that space and those that belong to none.
/// </summary>
public class InMemoryQueryExecutor : IOctopusQueryExecutor, IWriteQueryExecutor
{
    readonly InMemoryDocumentStorage storage;
    /// <summary>
    /// Null means no space filter at all; it is set only through ForSpaceContext.
    /// </summary>
    readonly SpaceId? spaceId;
    readonly ILifetimeScope? scope;

    public InMemoryQueryExecutor(InMemoryDocumentStorage storage) : this(storage, null, null)
    {
    }

    /// <summary>The unit of work's executor, which hands out the access checkers of its scope.</summary>
    public InMemoryQueryExecutor(InMemoryDocumentStorage storage, ILifetimeScope scope) : this(storage, null, scope)
    {
    }

    InMemoryQueryExecutor(InMemoryDocumentStorage storage, SpaceId? spaceId, ILifetimeScope? scope)
    {
        this.storage = storage;
        this.spaceId = spaceId;
        this.scope = scope;
    }

    public IOctopusQueryExecutor ForSpaceContext(SpacePartitionsDefinition spacePartitions) => new InMemoryQueryExecutor(storage, spacePartitions.SpaceId, scope);

    public TKey AllocateId<TDocument, TKey>() where TDocument : class, IId<TKey> => new IdAllocator(storage).AllocateId<TDocument, TKey>();

    /// <summary>
    /// Resolves from the lifetime scope given at construction; an executor built with the storage
    /// alone throws here.
    /// </summary>
    public IAccessChecker<TRequest> GetAccessChecker<TRequest>()
        => (scope ?? throw new InvalidOperationException("This executor was made outside a unit of work, so it has no access checkers.")).Resolve<IAccessChecker<TRequest>>();

    /// <summary>
    /// Keeps a document when no space is set, when its type has no space, when its space is null,
    /// or when its space matches; narrowed to Spaces-1, a document of Spaces-2 is hidden.
    /// </summary>
    bool InScope(object document)
        => spaceId == null || document is not IMayHaveSpace mayHaveSpace || mayHaveSpace.SpaceId == null || mayHaveSpace.SpaceId == spaceId;

    /// <summary>
    /// Copied to a list, so the result is a snapshot that later writes do not change.
    /// </summary>
    public IQueryable<TDocument> Query<TDocument>() where TDocument : class
        => storage.TablesOf(typeof(TDocument)).SelectMany(t => t.Values).Where(InScope).Cast<TDocument>().ToList().AsQueryable();

    public TDocument? Load<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>
    {
        // Tables are keyed by the id's text, so a key of any type is looked up by its ToString.
        var key = id?.ToString() ?? throw new ArgumentNullException(nameof(id));
        foreach (var table in storage.TablesOf(typeof(TDocument)))
            if (table.TryGetValue(key, out var document) && InScope(document))
                return (TDocument)document;
        // A document outside the space reads as missing, so LoadRequired reports it as not found.
        return null;
    }

    public TDocument LoadRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>
        => Load<TDocument, TKey>(id) ?? throw new EntityNotFoundException($"The {typeof(TDocument).Name} '{id}' was not found.");

    /// <summary>
    /// Keeps the order of the ids and throws on the first one not found.
    /// </summary>
    public List<TDocument> LoadManyRequired<TDocument, TKey>(IEnumerable<TKey> ids) where TDocument : class, IId<TKey>
        => ids.Select(LoadRequired<TDocument, TKey>).ToList();

    public void Insert<TDocument>(TDocument document) where TDocument : class
    {
        // Writes ignore the space filter; an id already in the table throws, Update adds or
        // replaces, and Delete of a missing id does nothing.
        if (!storage.Table(document.GetType()).TryAdd(Key(document), document))
            throw new InvalidOperationException($"A {document.GetType().Name} with id '{Key(document)}' already exists.");
    }

    public void Update<TDocument>(TDocument document) where TDocument : class
        => storage.Table(document.GetType())[Key(document)] = document;

    public void Delete<TDocument>(TDocument document) where TDocument : class
        => storage.Table(document.GetType()).TryRemove(Key(document), out _);

    /// <summary>
    /// Reads the Id property by reflection; a type without one, or a null id, throws.
    /// </summary>
    static string Key(object document)
        => document.GetType().GetProperty("Id")?.GetValue(document)?.ToString() ?? throw new ArgumentException($"A {document.GetType().Name} has no id.");
}
