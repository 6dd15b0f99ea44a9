/*
 * Begins transactions over the shared in-memory storage. The async transaction reads the storage
 * directly and holds inserts in a list until CommitAsync adds them. The raw transaction gets a
 * context whose connections come from the given database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Persistence;
using Octopus.Data.Model;
using SqlServerStandIn;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// Transactions over the documents kept in memory (SQL Server is not here): loads read the shared
/// storage, inserts wait in the transaction until it commits.
/// </summary>
public class InMemoryRelationalStore : IRawRelationalStore
{
    readonly InMemoryDocumentStorage storage;
    readonly SqlStandInDatabase database;

    public InMemoryRelationalStore(InMemoryDocumentStorage storage, SqlStandInDatabase database)
    {
        this.storage = storage;
        this.database = database;
    }

    /// <summary>
    /// Each call builds a fresh RawDbContext, and the RawTransaction keeps its own pending writes.
    /// </summary>
    public IRawRelationalTransaction BeginTransaction(string name, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        => new RawTransaction(storage, new RawDbContext(database.CreateConnection));

    public Task<IRelationalTransaction> BeginTransactionAsync(string name, CancellationToken cancellationToken, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        => Task.FromResult<IRelationalTransaction>(new Transaction(storage));

    class Transaction : IRelationalTransaction
    {
        readonly InMemoryDocumentStorage storage;
        /// <summary>
        /// Inserts waiting for commit; loads and queries do not see them.
        /// </summary>
        readonly List<IId> inserted = new();

        public Transaction(InMemoryDocumentStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Returns the first table's match that is a TDocument, or null.
        /// </summary>
        public Task<TDocument?> LoadAsync<TDocument>(string id, CancellationToken cancellationToken) where TDocument : class, IId
            => Task.FromResult(storage.TablesOf(typeof(TDocument))
                .Select(t => t.TryGetValue(id, out var document) ? document as TDocument : null)
                .FirstOrDefault(d => d != null));

        public Task InsertAsync<TDocument>(TDocument document, CancellationToken cancellationToken) where TDocument : class, IId
        {
            inserted.Add(document);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Listed at call time, so inserts committed later are not in the result.
        /// </summary>
        public IQueryable<TDocument> Query<TDocument>() where TDocument : class
            => storage.TablesOf(typeof(TDocument)).SelectMany(t => t.Values).OfType<TDocument>().ToList().AsQueryable();

        /// <summary>
        /// Adds each waiting insert to the table of its runtime type, keyed by its Id; it throws at
        /// the first id already present.
        /// </summary>
        public Task CommitAsync(CancellationToken cancellationToken)
        {
            foreach (var document in inserted)
                if (!storage.Table(document.GetType()).TryAdd(document.Id, document))
                    throw new InvalidOperationException($"A {document.GetType().Name} with id '{document.Id}' already exists.");
            inserted.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops inserts that were never committed; after a commit the list is already empty.
        /// </summary>
        public void Dispose()
        {
            inserted.Clear();
        }
    }
}
