using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Persistence.Database;

/// <summary>
/// The server's EF Core context (on EF Core's InMemory provider here, since SQL Server is not):
/// deleted spaces and sagas. Its ServerTask set is the core's document store of server tasks.
/// </summary>
public class OctopusDbContext(DbContextOptions<OctopusDbContext> options, InMemoryDocumentStorage documents) : DbContext(options)
{
    ServerTaskSet? serverTasks;

    public override DbSet<TEntity> Set<TEntity>()
        => typeof(TEntity) == typeof(ServerTask) ? (DbSet<TEntity>)(object)(serverTasks ??= new ServerTaskSet(documents)) : base.Set<TEntity>();

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<SpaceId>().HaveConversion<TinyTypeConverter<SpaceId>>();
        configurationBuilder.Properties<CorrelationId>().HaveConversion<TinyTypeConverter<CorrelationId>>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<DeletedSpace>().HasKey(d => d.Id);
        var saga = modelBuilder.Entity<DeletedSpacesCleanupSaga>();
        saga.HasKey(s => s.CorrelationId);
        saga.Property(s => s.RemainingSpaceIds).HasConversion(
            ids => string.Join(",", ids.Select(i => i.Value)),
            text => text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(i => new SpaceId(i)).ToList(),
            new ValueComparer<List<SpaceId>>((a, b) => a!.SequenceEqual(b!), ids => ids.Aggregate(0, (hash, id) => HashCode.Combine(hash, id)), ids => ids.ToList()));
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        serverTasks?.Save();
        return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    /// <summary>The domain events that the server tasks added or updated here have raised since last taken.</summary>
    public IReadOnlyList<DomainEvent> TakeDomainEvents() => serverTasks?.TakeDomainEvents() ?? [];
}
