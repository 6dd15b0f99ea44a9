/*
 * Stands in for EF Core's set of server tasks by using the document store instead of the model.
 * Add and Update only queue tasks, and Save, which the context calls before its own save, writes
 * the queues into the store's ServerTask table. TakeDomainEvents collects the events of the queued
 * tasks. Queries, synchronous or async, run in memory over a fresh copy of the table's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Core.Persistence.Database;

/// <summary>
/// The context's set of server tasks, which are documents of the core's in-memory store: queries read
/// the store; added and updated tasks are written to it when the context saves.
/// </summary>
class ServerTaskSet(InMemoryDocumentStorage documents) : DbSet<ServerTask>, IQueryable<ServerTask>
{
    readonly List<ServerTask> added = [];
    readonly List<ServerTask> updated = [];

    /// <summary>
    /// Copies the table into a list on each access, so a query sees the store as it was then,
    /// without any queued tasks.
    /// </summary>
    IQueryable<ServerTask> Stored => documents.Table(typeof(ServerTask)).Values.Cast<ServerTask>().ToList().AsQueryable();

    public override IEntityType EntityType => throw new NotSupportedException("Server tasks are documents, not entities of the model");

    public override EntityEntry<ServerTask> Add(ServerTask entity)
    {
        added.Add(entity);
        return null!;
    }

    public override EntityEntry<ServerTask> Update(ServerTask entity)
    {
        updated.Add(entity);
        return null!;
    }

    public void Save()
    {
        var table = documents.Table(typeof(ServerTask));
        // New tasks are written first and must not clash with an id already stored; updates then
        // overwrite or insert by id.
        foreach (var task in added)
            if (!table.TryAdd(task.Id, task))
                throw new InvalidOperationException($"A ServerTask with the id '{task.Id}' already exists.");
        foreach (var task in updated)
            table[task.Id] = task;
        // Cleared only after every write has succeeded, so the next save does not write the same
        // tasks again.
        added.Clear();
        updated.Clear();
    }

    public IReadOnlyList<DomainEvent> TakeDomainEvents()
    {
        // Distinct stops a task that was both added and updated from being asked for its events
        // twice.
        var events = added.Concat(updated).Distinct().SelectMany(t => t.TakeDomainEvents()).ToList();
        return events;
    }

    public IEnumerator<ServerTask> GetEnumerator() => Stored.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    Type IQueryable.ElementType => typeof(ServerTask);

    Expression IQueryable.Expression => Stored.Expression;

    IQueryProvider IQueryable.Provider => Stored.Provider;

    public override async IAsyncEnumerator<ServerTask> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        foreach (var task in Stored)
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return task;
        }
        await System.Threading.Tasks.Task.CompletedTask;
    }
}
