/*
 * Hands out transactions over the shared in-memory storage, each with an EF Core context made from
 * the factory on first use.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;

namespace Octopus.Core.RelationalStorage;

/// <summary>Begins transactions over the documents kept in memory.</summary>
public class OctopusRelationalStore(InMemoryDocumentStorage storage, IDbContextFactory<OctopusDbContext> dbContextFactory) : IOctopusRelationalStore
{
    /// <summary>
    /// Makes a new transaction on each call; that transaction disposes its own context.
    /// </summary>
    public IOctopusRelationalTransaction BeginTransaction(string name, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        => new OctopusRelationalTransaction(storage, dbContextFactory);
}
