/*
 * Purges the data left behind by a deleted space, keyed by the command's space id. It loads the
 * DeletedSpace record and cancels any running task that owns the space. Then, inside one database
 * transaction, it writes task log entries, passes the data removal to the cleanup service, removes
 * the record and commits. A completion event is published both when the record is already gone and
 * after a successful commit, so a repeated command still yields the same event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NServiceBus;
using Octopus.Core.Features.Spaces;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.MessageContracts.ServiceBus;
using Octopus.Core.MessageContracts.ServiceBus.DeletedSpacesCleanup;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Serilog;

namespace Octopus.Server.Sagas.CleanDeletedSpaces;

[Endpoint(OctopusEndpointConstants.CoreEndpoint)]
public class CleanUpDeletedSpaceCommandHandler : IHandleMessages<CleanUpDeletedSpaceCommand>
{
    private readonly IDbContextFactory<OctopusDbContext> dbContextFactory;
    private readonly ICleanupDeletedSpace cleanupDeletedSpace;
    private readonly IRunningTaskLookup runningTaskLookup;
    private readonly ITaskLogFactory taskLogFactory;
    private readonly ILogger logger;

    public CleanUpDeletedSpaceCommandHandler(
        IDbContextFactory<OctopusDbContext> dbContextFactory,
        ILogger logger,
        ITaskLogFactory taskLogFactory,
        ICleanupDeletedSpace cleanupDeletedSpace,
        IRunningTaskLookup runningTaskLookup)
    {
        this.dbContextFactory = dbContextFactory;
        this.cleanupDeletedSpace = cleanupDeletedSpace;
        this.runningTaskLookup = runningTaskLookup;
        this.taskLogFactory = taskLogFactory;
        this.logger = logger;
    }

    public async Task Handle(CleanUpDeletedSpaceCommand command, IMessageHandlerContext context)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(context.CancellationToken);
        var deletedSpace = await db.Set<DeletedSpace>().SingleOrDefaultAsync(d => d.SpaceId == command.SpaceId, context.CancellationToken);
        // A missing record is treated as already cleaned up. The completion event is still
        // published before returning, so repeating the command yields the same event.
        if (deletedSpace is null)
        {
            logger.Debug("Space {SpaceId} is already cleaned up, skipping", command.SpaceId);
            await context.Publish(new SpaceCleanupCompletedEvent(command.CorrelationId, command.SpaceId));
            return;
        }

        logger.Debug("Handling a {Command} event with sequence {SequenceNumber}", nameof(CleanUpDeletedSpaceCommand), context.MessageHeaders[HeaderKeys.SequenceNumber]);
        // OwningTaskId is asserted non-null with the ! operator. A null lookup result skips
        // cancellation entirely.
        var runningTask = runningTaskLookup.GetRunningTaskForSpace(deletedSpace.OwningTaskId!);
        if (runningTask != null)
        {
            logger.Debug("Cancelling currently running task {OwningTaskId} for space {SpaceId}", deletedSpace.OwningTaskId, deletedSpace.SpaceId);
            runningTask.Cancel($"{command.SpaceId} was deleted");
        }

        // The transaction spans the cleanup service's work and the record removal. If anything
        // before CommitAsync throws, disposing the uncommitted transaction rolls it back and the
        // DeletedSpace record remains.
        await using var transaction = await db.Database.BeginTransactionAsync(context.CancellationToken);

        // The task log is keyed by the command's correlation id, so every entry for this cleanup
        // lands in one log.
        var taskLog = taskLogFactory.Create(command.CorrelationId);

        await taskLog.Information($"Beginning cleanup of Space {command.SpaceId}.", context.CancellationToken);
        // Flushing here writes the opening entry out before the cleanup service runs.
        await taskLog.Flush(context.CancellationToken);

        await cleanupDeletedSpace.CleanupSpaceData(db, deletedSpace, taskLog, context.CancellationToken);

        // The measurement covers the removal, save and commit, and it ends when the scope is
        // disposed after the commit.
        await using (await taskLogFactory.MeasureDuration($"deleting deleted space record for Space {command.SpaceId}", context.SynchronizedStorageSession, taskLog))
        {
            db.Remove(deletedSpace);
            await taskLog.Information($"Cleanup complete for Space {command.SpaceId}. Deleted everything.");

            // SaveChangesAsync issues the delete inside the open transaction. CommitAsync then
            // makes it durable together with the changes the cleanup service made through the same
            // context.
            await db.SaveChangesAsync(context.CancellationToken);

            await transaction.CommitAsync(context.CancellationToken);
        }

        await context.Publish(new SpaceCleanupCompletedEvent(command.CorrelationId, command.SpaceId));
    }

    /// <summary>
    /// Relational providers get the id from the database's NEWID(). Other providers fall back to a
    /// GUID in "N" format, which is 32 hex digits with no hyphens, so the text format differs by
    /// provider.
    /// </summary>
    private async Task<string> GetCleanupTaskId(OctopusDbContext db, CancellationToken cancellationToken)
    {
        if (db.Database.IsRelational())
        {
            return await db.Database.SqlQueryRaw<string>("SELECT NEWID() AS Value").SingleAsync(cancellationToken);
        }

        return Guid.NewGuid().ToString("N");
    }
}
