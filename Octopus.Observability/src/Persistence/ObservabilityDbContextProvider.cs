using Microsoft.EntityFrameworkCore;
using Octopus.Core.Infrastructure.ResolutionTracking;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Persistence.Database.Functions.Relational;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;

// ReSharper disable once CheckNamespace
namespace Octopus.Observability.Persistence;

/// <summary>
/// Hands out one context per provider instance; the context is not thread-safe, so a provider
/// should not be shared across concurrent work.
/// </summary>
public class ObservabilityDbContextProvider
{
    private readonly ISqlConnectionStringProvider sqlConnectionStringProvider;
    private readonly IMasterKeyEncryption masterKeyEncryption;
    private readonly ContainerProvenance containerProvenance;
    private readonly DbContextTracker dbContextTracker;
    private ObservabilityDbContext? cacheDbContext;

    public ObservabilityDbContextProvider(ISqlConnectionStringProvider sqlConnectionStringProvider,
        IMasterKeyEncryption masterKeyEncryption,
        ContainerProvenance containerProvenance,
        DbContextTracker dbContextTracker)
    {
        this.sqlConnectionStringProvider = sqlConnectionStringProvider;
        this.masterKeyEncryption = masterKeyEncryption;
        this.containerProvenance = containerProvenance;
        this.dbContextTracker = dbContextTracker;
    }

    public ObservabilityDbContext Get()
    {
        // Created lazily on first call and reused afterwards; the provider never disposes it, so
        // its owner must.
        return cacheDbContext ??= CreateContext();
    }
    
    private ObservabilityDbContext CreateContext()
    {
        // Observability data lives in the Kubernetes storage partition's database (here a database of
        // EF Core's InMemory provider, since SQL Server is not; as in SQL Server, the columns the
        // database fills, such as the row versions, are not required of a new row).
        var connectionString = sqlConnectionStringProvider.GetConnectionString(null, StoragePartition.Kubernetes);
        var builder = new DbContextOptionsBuilder<ObservabilityDbContext>();

        var optionsBuilder = builder
            .UseInMemoryDatabase(connectionString, inMemory => inMemory.EnableNullChecks(false))
            .UseMasterKeyEncryption(masterKeyEncryption)
            .UseDbContextTracking(dbContextTracker)
            .CacheModelUsingContainerIdentifier(containerProvenance.ContainerIdentifier)
            .AddTinyTypeSupport()
            .AddReferenceCollectionSupport()
            .AddRelationalFunctionSupport();

        // Passing the tracker lets Dispose untrack the context it was registered with.
        return new ObservabilityDbContext(optionsBuilder.Options, dbContextTracker);
    }
}
