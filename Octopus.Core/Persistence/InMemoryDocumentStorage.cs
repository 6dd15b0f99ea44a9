using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Core.Persistence;

/// <summary>
/// Holds every document while the server runs, since no SQL Server is here: per concrete document
/// type, a table from id (ignoring case) to document. One instance is shared by all document stores.
/// </summary>
public class InMemoryDocumentStorage
{
    readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, object>> tables = new();
    readonly ConcurrentDictionary<Type, long> lastIds = new();

    public ConcurrentDictionary<string, object> Table(Type documentType)
        => tables.GetOrAdd(documentType, _ => new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase));

    /// <summary>The tables of the given type and of every type derived from it.</summary>
    public IEnumerable<ConcurrentDictionary<string, object>> TablesOf(Type documentType)
        => tables.Where(t => documentType.IsAssignableFrom(t.Key)).Select(t => t.Value);

    public long NextId(Type documentType) => lastIds.AddOrUpdate(documentType, 1, (_, last) => last + 1);
}
