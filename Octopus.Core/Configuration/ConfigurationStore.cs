/*
 * Keeps settings documents in the shared in-memory storage, one table per document type, keyed by
 * id. Get returns null for an unknown id. Create refuses an id that is already present, and Update
 * writes over whatever that id holds.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Data.Model;
using Octopus.Data.Storage.Configuration;

namespace Octopus.Core.Configuration;

/// <summary>
/// The settings documents, kept with the other documents in memory.
/// </summary>
public class ConfigurationStore : IConfigurationStore
{
    readonly InMemoryDocumentStorage storage;

    public ConfigurationStore(InMemoryDocumentStorage storage)
    {
        this.storage = storage;
    }

    public TDocument? Get<TDocument>(string id) where TDocument : class, IId
        => storage.Table(typeof(TDocument)).TryGetValue(id, out var document) ? (TDocument)document : null;

    /// <summary>
    /// No I/O happens here; the synchronous read is wrapped in a completed task.
    /// </summary>
    public Task<TDocument?> GetAsync<TDocument>(string id, CancellationToken cancellationToken) where TDocument : class, IId
        => Task.FromResult(Get<TDocument>(id));

    public void Create<TDocument>(TDocument document) where TDocument : class, IId
    {
        // TryAdd fails on an existing id, so a second Create with the same id throws instead of
        // replacing the document.
        if (!storage.Table(typeof(TDocument)).TryAdd(document.Id, document))
            throw new System.InvalidOperationException($"A {typeof(TDocument).Name} with id {document.Id} already exists");
    }

    public void Update<TDocument>(TDocument document) where TDocument : class, IId
        => storage.Table(typeof(TDocument))[document.Id] = document;
}
