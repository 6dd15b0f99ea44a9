using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Infrastructure.DomainEvents;

namespace Octopus.Core.Persistence.Database;

/// <summary>
/// Opens one context for a unit of work (the lifetime scope tagged <see cref="UnitOfWorkTag"/>) and
/// saves it when the unit of work ends, after handing on the domain events raised in it.
/// </summary>
public class OctopusDbContextProvider(IDbContextFactory<OctopusDbContext> contextFactory, IDomainEventPublisher domainEventPublisher)
    : IOctopusDbContextProvider, IAsyncDisposable
{
    public const string UnitOfWorkTag = "UnitOfWork";

    OctopusDbContext? context;

    public async Task<OctopusDbContext> GetAsync(CancellationToken cancellationToken)
        => context ??= await contextFactory.CreateDbContextAsync(cancellationToken);

    /// <summary>The handlers of the domain events may change more in the same context, so events are taken until none are left.</summary>
    public async Task SaveChangesAsync(CancellationToken cancellationToken)
    {
        if (context == null)
            return;
        while (context.TakeDomainEvents() is { Count: > 0 } domainEvents)
            await domainEventPublisher.PublishEach(domainEvents, cancellationToken);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        if (context != null)
            await context.DisposeAsync();
    }
}
