using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Core.Persistence;

/// <summary>
/// Holds every document while the server runs, since no SQL Server is here: per concrete document
/// type, a table from id (ignoring case) to document. One instance is shared by all document stores.
/// </summary>
public class InMemoryDocumentStorage : IOctopusKeyAllocator
{
    readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, object>> tables = new();
    readonly ConcurrentDictionary<string, long> lastIds = new(StringComparer.OrdinalIgnoreCase);

    public ConcurrentDictionary<string, object> Table(Type documentType)
        => tables.GetOrAdd(documentType, _ => new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase));

    /// <summary>The tables of the given type and of every type derived from it.</summary>
    public IEnumerable<ConcurrentDictionary<string, object>> TablesOf(Type documentType)
        => tables.Where(t => documentType.IsAssignableFrom(t.Key)).Select(t => t.Value);

    public long NextId(Type documentType) => NextId(new TableNameProvider().For(documentType));

    /// <summary>Ids are numbered per table, so the key allocator and the document stores never hand out the same one.</summary>
    public long NextId(string tableName) => lastIds.AddOrUpdate(tableName, 1, (_, last) => last + 1);
}
