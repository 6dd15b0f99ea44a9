/*
 * Reads the script names recorded in the database's SchemaVersions table, leaving out names ending
 * in .cs or .sql, inside a read-committed transaction named after the caller.
 */
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.RelationalStorage;

namespace Octopus.ImportExport;

internal class ExportManifestDbSchemaProvider : IExportManifestDbSchemaProvider
{
    private readonly IRawRelationalStore store;

    public ExportManifestDbSchemaProvider(IRawRelationalStore store)
    {
        this.store = store;
    }

    /// <summary>
    /// CallerMemberName fills in the calling member, so a call from BuildManifest names the
    /// transaction "ExportManifestProvider.BuildManifest".
    /// </summary>
    public string[] GetSchemaVersions([CallerMemberName] string callerName = "")
    {
        using var tx = store.BeginTransaction($@"ExportManifestProvider.{callerName}", IsolationLevel.ReadCommitted);
        return tx.DbContext.Database.SqlQueryRaw<string>("SELECT [ScriptName] FROM [SchemaVersions] WHERE [ScriptName] NOT LIKE '%.cs' AND [ScriptName] NOT LIKE '%.sql'")
            .ToArray();
    }
}
