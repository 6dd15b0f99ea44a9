/*
 * Drives the deleted-spaces cleanup saga end to end on the server's in-process bus. Helpers seed
 * deleted-space rows with one project each, queue the start command, and pump queued messages one
 * at a time until none remain, so each test controls what happens between steps. Results are read
 * back through fresh database contexts and the document store: the task's final state, which
 * deleted-space rows remain, the task log entries, and whether the saga's own row is gone.
 */
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Core.Diagnostics;
using Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.ServiceBus;

namespace Octopus.Tests;

/// <summary>
/// The deleted-spaces cleanup saga on the start's in-process bus: the tests send its commands and
/// hand the queued messages on themselves.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part012SagasTests(ServerFactory server)
{
    static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// Resolved from the root container, so the bus, stores and database are the ones shared by
    /// every test in the server collection, which is why ids are made unique.
    /// </summary>
    readonly ILifetimeScope scope = server.Services.GetRequiredService<ILifetimeScope>();
    InProcessServiceBus Bus => scope.Resolve<InProcessServiceBus>();

    async Task<SpaceId[]> DeleteSpaces(int count)
    {
        await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
        // An eight-hex-digit random suffix keeps each space id distinct across tests that share
        // the database.
        var spaceIds = Enumerable.Range(0, count).Select(_ => new SpaceId("Spaces-" + Guid.NewGuid().ToString("N")[..8])).ToArray();
        foreach (var spaceId in spaceIds)
        {
            db.Add(new DeletedSpace(Guid.NewGuid().ToString(), spaceId, null));
            await scope.Resolve<IDocumentStore<Project, string>>().Add(new Project("Projects-" + spaceId.Value, "Web", spaceId), None);
        }
        await db.SaveChangesAsync(None);
        return spaceIds;
    }

    async Task<List<SpaceId>> DeletedSpaceIds()
    {
        await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
        return await db.Set<DeletedSpace>().Select(d => d.SpaceId).ToListAsync(None);
    }

    /// <summary>Sends the start and hands on the start command only; returns the task it made.</summary>
    async Task<ServerTask> Start()
    {
        var tasks = scope.Resolve<IDocumentStore<ServerTask, string>>();
        // Ids of tasks existing before the command are recorded so that the one new DeleteSpaces
        // task can be singled out among tasks other tests left behind.
        var before = tasks.Query().Select(t => t.Id).ToHashSet();
        Bus.Enqueue(new StartDeletedSpaceCleanupCommand());
        // Only the start command is dispatched here, so the task is observed before any space is
        // cleaned, and Single fails if no matching task or more than one appeared.
        Assert.True(await Bus.DispatchNext(None));
        return Assert.Single(tasks.Query(), t => !before.Contains(t.Id) && t.Name == "DeleteSpaces");
    }

    async Task DispatchAll()
    {
        // DispatchNext returns false once the queue is empty, and messages enqueued by handlers
        // during the loop are picked up by the same loop.
        while (await Bus.DispatchNext(None))
        {
        }
    }

    async Task<bool> SagaExists(ServerTask task)
    {
        await using var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None);
        return await db.Set<DeletedSpacesCleanupSaga>().AnyAsync(s => s.CorrelationId == task.CorrelationId, None);
    }

    [Fact]
    public async Task EachDeletedSpaceIsCleanedInTheSagaTaskAndTheTaskSucceeds()
    {
        var spaceIds = await DeleteSpaces(2);

        var task = await Start();
        Assert.Equal(ServerTaskState.Executing, task.State);
        await DispatchAll();

        Assert.Equal(ServerTaskState.Success, task.State);
        Assert.DoesNotContain(await DeletedSpaceIds(), spaceIds.Contains);
        Assert.DoesNotContain(scope.Resolve<IDocumentStore<Project, string>>().Query(), p => spaceIds.Contains(p.SpaceId));
        // The cast exposes the in-memory log's entries and its finished flag.
        var log = (TaskLogFactory.TaskLog)scope.Resolve<TaskLogFactory>().Get(task.GetCorrelationId());
        Assert.True(log.IsFinished);
        foreach (var spaceId in spaceIds)
            Assert.Contains(log.Entries, e => e.Message == $"Cleanup complete for Space {spaceId}. Deleted everything.");
        Assert.False(await SagaExists(task));
    }

    [Fact]
    public async Task CancelLetsTheSpaceBeingCleanedFinishThenCancelsTheTask()
    {
        await DeleteSpaces(2);
        var remainingBefore = (await DeletedSpaceIds()).Count;

        var task = await Start();
        // The cancel is queued behind whatever the start command enqueued, and the count below
        // shows the run ends with exactly one row fewer than before it started.
        Bus.Enqueue(new CancelDeletedSpaceCleanupCommand(task.GetCorrelationId()));
        await DispatchAll();

        Assert.Equal(ServerTaskState.Canceled, task.State);
        Assert.Equal(remainingBefore - 1, (await DeletedSpaceIds()).Count);
        Assert.False(await SagaExists(task));
    }

    [Fact]
    public async Task ASpaceAlreadyCleanedIsSkippedAndTheSagaStillFinishes()
    {
        await DeleteSpaces(2);

        var task = await Start();
        await using (var db = await scope.Resolve<IDbContextFactory<OctopusDbContext>>().CreateDbContextAsync(None))
        {
            // Every deleted-space row is removed between the start and the rest of the run,
            // including rows made by other tests, so the saga finds nothing left to clean.
            db.RemoveRange(await db.Set<DeletedSpace>().ToListAsync(None));
            await db.SaveChangesAsync(None);
        }
        await DispatchAll();

        Assert.Equal(ServerTaskState.Success, task.State);
        Assert.False(await SagaExists(task));
    }
}
