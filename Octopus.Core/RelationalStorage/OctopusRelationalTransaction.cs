using System;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// A transaction over the documents kept in memory (SQL Server is not here): its reads and writes
/// go straight to them; its EF Core context is made when first asked for.
/// </summary>
public class OctopusRelationalTransaction(InMemoryDocumentStorage storage, IDbContextFactory<OctopusDbContext> dbContextFactory) : IOctopusRelationalTransaction
{
    readonly Lazy<OctopusDbContext> dbContext = new(dbContextFactory.CreateDbContext);

    public OctopusDbContext DbContext => dbContext.Value;

    public IWriteQueryExecutor ForSpaceContext(SpacePartitionsDefinition spacePartitions)
        => (IWriteQueryExecutor)new InMemoryQueryExecutor(storage).ForSpaceContext(spacePartitions);

    public IOctopusQueryExecutor ForSpecificSpaceAndSystem(SpaceId spaceId)
        => new InMemoryQueryExecutor(storage).ForSpaceContext(SpacePartitionsDefinition.SpecificSpace(spaceId));

    public void Dispose()
    {
        if (dbContext.IsValueCreated)
            dbContext.Value.Dispose();
    }
}
