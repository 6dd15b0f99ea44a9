/*
 * Buffers inserts, updates and deletes in a map keyed by runtime type and id, where a null entry
 * marks a delete. Reads consult that map before the shared storage, so a transaction sees its own
 * writes. Commit replays the map into storage, and Dispose discards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Persistence;
using Octopus.Data.Model;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// A raw transaction over the documents kept in memory: inserts, updates and deletes wait in the
/// transaction (its own reads see them) and reach the shared storage only when it commits.
/// </summary>
class RawTransaction(InMemoryDocumentStorage storage, RawDbContext dbContext) : IRawRelationalTransaction
{
    readonly Dictionary<(Type Type, string Id), object?> pending = new();

    public RawDbContext DbContext { get; } = dbContext;

    /// <summary>
    /// Binds Id at run time, so a type without it fails there; a null id throws.
    /// </summary>
    static string IdOf(object document)
        => ((dynamic)document).Id?.ToString() ?? throw new ArgumentException($"The {document.GetType().Name} has no id.");

    public IQueryable<TDocument> Query<TDocument>() where TDocument : class
    {
        // Drops stored documents that a pending entry of a matching type and id (case ignored)
        // replaces or deletes, then adds the pending ones; a pending delete, being null, adds
        // nothing.
        var committed = storage.TablesOf(typeof(TDocument))
            .SelectMany(t => t.Values.OfType<TDocument>())
            .Where(d => !pending.Keys.Any(k => k.Type.IsInstanceOfType(d) && string.Equals(k.Id, IdOf(d), StringComparison.OrdinalIgnoreCase)));
        var written = pending.Values.OfType<TDocument>();
        return committed.Concat(written).ToList().AsQueryable();
    }

    TDocument? Find<TDocument>(string id) where TDocument : class
    {
        // A pending delete matches here and yields null, so a deleted document reads as missing
        // rather than falling back to storage.
        foreach (var ((type, key), document) in pending)
            if (typeof(TDocument).IsAssignableFrom(type) && string.Equals(key, id, StringComparison.OrdinalIgnoreCase))
                return document as TDocument;
        return storage.TablesOf(typeof(TDocument))
            .Select(t => t.TryGetValue(id, out var document) ? document as TDocument : null)
            .FirstOrDefault(d => d != null);
    }

    public TDocument? Load<TDocument>(string id) where TDocument : class, IId<string> => Find<TDocument>(id);

    /// <summary>
    /// A null id yields null instead of throwing.
    /// </summary>
    public TDocument? Load<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey> => id == null ? null : Find<TDocument>(id.ToString()!);

    public TDocument LoadRequired<TDocument>(string id) where TDocument : class, IId<string>
        => Load<TDocument>(id) ?? throw new EntityNotFoundException($"The {typeof(TDocument).Name} '{id}' was not found.");

    public TDocument LoadRequired<TDocument, TKey>(TKey id) where TDocument : class, IId<TKey>
        => Load<TDocument, TKey>(id) ?? throw new EntityNotFoundException($"The {typeof(TDocument).Name} '{id}' was not found.");

    /// <summary>
    /// Missing ids are skipped, so the list can be shorter than the ids given.
    /// </summary>
    public List<TDocument> LoadMany<TDocument>(IEnumerable<string> ids) where TDocument : class, IId<string>
        => ids.Select(Load<TDocument>).OfType<TDocument>().ToList();

    public List<TDocument> LoadMany<TDocument, TKey>(IEnumerable<TKey> ids) where TDocument : class, IId<TKey>
        => ids.Select(Load<TDocument, TKey>).OfType<TDocument>().ToList();

    public void Insert<TDocument>(TDocument document) where TDocument : class
    {
        var key = (document.GetType(), IdOf(document));
        // Only a document of the exact same type blocks the insert; after a pending delete of it,
        // Find returns null and the insert goes ahead.
        if (Find<object>(key.Item2) is { } existing && existing.GetType() == key.Item1)
            throw new UniqueConstraintViolationException($"A {key.Item1.Name} with id '{key.Item2}' already exists.");
        pending[key] = document;
    }

    /// <summary>
    /// There is no existence check: at commit this adds the document if it is absent.
    /// </summary>
    public void Update<TDocument>(TDocument document) where TDocument : class => pending[(document.GetType(), IdOf(document))] = document;

    public void Delete<TDocument>(TDocument document) where TDocument : class => pending[(document.GetType(), IdOf(document))] = null;

    public void Commit()
    {
        // Writes each entry to its type's table in the map's order; a delete of an absent id does
        // nothing.
        foreach (var ((type, id), document) in pending)
        {
            var table = storage.Table(type);
            if (document == null)
                table.TryRemove(id, out _);
            else
                table[id] = document;
        }

        pending.Clear();
    }

    public void Dispose() => pending.Clear();
}
