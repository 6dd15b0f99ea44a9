/*
 * Loads and persists saga state through the shared DbContext and sends saga side-effect commands
 * on the core service bus. Load reads the saga by correlation id with update and row lock hints,
 * so the row stays locked while the saga is processed in the enclosing transaction. Update sends
 * every side-effect command first. It then removes a completed saga, or adds or marks changes on
 * one that is still active. Neither method calls SaveChanges, so persisting the changes is left to
 * whoever owns the context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NServiceBus;
using NServiceBus.Extensibility;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Persistence.Database.Functions.Relational.Queryable;
using Octopus.Core.Sagas;
using Octopus.Server.MessageContracts.Diagnostics;
using ICommand = NServiceBus.ICommand;

namespace Octopus.Server.Sagas
{
    public class SagaRepository<TSaga> : ISagaRepository<TSaga> where TSaga : Saga
    {
        readonly IOctopusDbContextProvider dbContextProvider;
        readonly Core.ExecutionsV2.Infrastructure.ICoreServiceBus serviceBus;

        public SagaRepository(IOctopusDbContextProvider dbContextProvider,
            Core.ExecutionsV2.Infrastructure.ICoreServiceBus serviceBus)
        {
            this.dbContextProvider = dbContextProvider;
            this.serviceBus = serviceBus;
        }

        public async Task<TSaga> Load(CorrelationId correlationId, CancellationToken cancellationToken)
        {
            var db = await dbContextProvider.GetAsync(cancellationToken);

            // FirstOrDefaultAsync returns null when no saga has this correlation id.
            return await db.Set<TSaga>()
                .UseQuerySplittingBehaviorForAggregate()
                .WithTableHints(TableHint.UpdLock, TableHint.RowLock)
                .FirstOrDefaultAsync(s => s.CorrelationId == correlationId, cancellationToken);
        }

        public async Task Update(TSaga saga, SagaResult result, CancellationToken cancellationToken)
        {
            // Side effects go out before the saga change is tracked. If a send throws, UpdateSaga
            // never runs.
            await ProcessSideEffects(result.SideEffects, cancellationToken);
            await UpdateSaga(saga, result.IsComplete, cancellationToken);
        }

        async Task ProcessSideEffects(ICommand[] sideEffects, CancellationToken cancellationToken)
        {
            foreach (var sideEffect in sideEffects)
            {
                // Commands are sent one at a time in array order, and each send is awaited before
                // the next one starts.
                await serviceBus.Send(sideEffect, cancellationToken);
            }
        }

        async Task UpdateSaga(TSaga saga, bool isComplete, CancellationToken cancellationToken)
        {
            var db = await dbContextProvider.GetAsync(cancellationToken);

            if (isComplete)
            {
                // This saga is finished so clean up.
                db.Remove(saga);
                return;
            }

            // A detached entry means the saga was not loaded through this context, so it is added
            // as new. Otherwise DetectAggregateChanges marks the changes on the tracked aggregate.
            var entry = db.Entry(saga);

            if (entry.State == EntityState.Detached)
            {
                db.Set<TSaga>().Add(saga);
            }
            else
            {
                entry.DetectAggregateChanges();
            }
        }
    }
}
