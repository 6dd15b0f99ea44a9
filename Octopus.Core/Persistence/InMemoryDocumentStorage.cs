using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Octopus.Core.Persistence;

/// <summary>
/// Holds every document while the server runs, since no SQL Server is here: per concrete document
/// type, a table from id (ignoring case) to document. One instance is shared by all document stores.
/// Between runs of the start the tables and the last ids are kept in a file (Save, Load).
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

    /// <summary>Writes the tables (each document with its type) and the last ids allocated.</summary>
    public void Save(TextWriter writer, JsonSerializer serializer)
        => serializer.Serialize(writer, new StoredDocuments(tables.ToDictionary(t => $"{t.Key.FullName}, {t.Key.Assembly.GetName().Name}", t => t.Value), new Dictionary<string, long>(lastIds)));

    /// <summary>Reads back what Save wrote, in place of the tables and ids of the same names.</summary>
    public void Load(TextReader reader, JsonSerializer serializer)
    {
        var stored = serializer.Deserialize<StoredDocuments>(new JsonTextReader(reader))!;
        foreach (var (type, table) in stored.Tables)
            tables[Type.GetType(type, true)!] = new ConcurrentDictionary<string, object>(table, StringComparer.OrdinalIgnoreCase);
        foreach (var (table, id) in stored.LastIds)
            lastIds[table] = id;
    }

    record StoredDocuments(IDictionary<string, ConcurrentDictionary<string, object>> Tables, IDictionary<string, long> LastIds);
}
