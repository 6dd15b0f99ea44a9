using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;

namespace Octopus.Core.Persistence.Database;

/// <summary>
/// Makes the contexts, all on one database of EF Core's InMemory provider (which has no
/// transactions: a transaction begun on it does nothing).
/// </summary>
public class OctopusDbContextFactory(InMemoryDocumentStorage documents) : IDbContextFactory<OctopusDbContext>
{
    readonly DbContextOptions<OctopusDbContext> options = new DbContextOptionsBuilder<OctopusDbContext>()
        .UseInMemoryDatabase("Octopus", new InMemoryDatabaseRoot())
        .ConfigureWarnings(w => w.Ignore(InMemoryEventId.TransactionIgnoredWarning))
        .Options;

    public OctopusDbContext CreateDbContext() => new(options, documents);
}
