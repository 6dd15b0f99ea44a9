/*
 * Renames the ProcessTemplate scope key to ProcessTemplateStep inside the stored JSON of frozen
 * RunbookRun variable sets. UpgradeSql returns early when ProcessTemplateVersion has no rows.
 * Otherwise it collects the Ids of candidate VariableSet rows. UpgradeDocumentAndSave then reloads
 * each row by Id, rewrites its JSON in memory through UpgradeDocument and writes it back. Export
 * sets are not changed.
 */
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0606RenameRunbookRunVariableSetJSONScopeField : UpgradeScript
{
    private readonly string TableName = "VariableSet";

    private string JsonColumnName => "JSON";

    
    /// <summary>
    /// Documents without a Variables array are left alone. For each variable object whose Scope has
    /// a ProcessTemplate entry, the same array moves under ProcessTemplateStep. For example, Scope
    /// {ProcessTemplate:[a]} becomes {ProcessTemplateStep:[a]}, and other scope keys stay.
    /// </summary>
    private void UpgradeDocument(JObject json)
    {
        if (json["Variables"] is not JArray variables)
        {
            return;
        }

        foreach (var variable in variables.OfType<JObject>())
        {
            if (variable["Scope"] != null)
            {
                var scope = variable["Scope"] as JObject;
                if (scope["ProcessTemplate"] != null)
                {
                    var processTemplateValues = scope["ProcessTemplate"] as JArray;
                    scope.Remove("ProcessTemplate");
                    scope["ProcessTemplateStep"] = processTemplateValues;
                    variable["Scope"] = scope;
                }
            }
        }
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }

    private string SelectDocumentIds(string tableName)
    {
        // Candidates are frozen RunbookRun rows last modified within a fixed window whose JSON
        // text contains ProcessTemplate anywhere. The match is textual, and UpgradeDocument
        // decides for each variable whether anything changes.
        return $"SELECT [Id] FROM [dbo].[{tableName}] WHERE [IsFrozen] = 1 AND [OwnerType] = 'RunbookRun' AND [LastModified] BETWEEN '2025-09-10 02:00:00 +00:00' AND '2025-09-25 23:59:59 +00:00' AND [JSON] LIKE '%ProcessTemplate%'";
    }

    private string SelectDocumentById(string tableName)
    {
        return $"SELECT [Id], [{JsonColumnName}] FROM [dbo].[{tableName}] WHERE [Id] = @id";
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // An empty ProcessTemplateVersion table means the whole data pass is skipped.
        var versionCount = commandExecutor.ExecuteScalar<int>("SELECT COUNT(*) from [dbo].[ProcessTemplateVersion]");
        if (versionCount == 0)
            return;

        // The Id list is fully read with ToList before any update runs, so the reading stream is
        // finished before writes begin.
        commandExecutor.Stream(SelectDocumentIds(TableName),
                record => (string) record["Id"])
            .ToList().ForEach(record =>
            {
                UpgradeDocumentAndSave(record, commandExecutor, TableName);
            })
            ;
    }
    
    /// <summary>
    /// Pairs a row Id with its parsed JSON document for one load-modify-save cycle.
    /// </summary>
    private class Record
    {
        public Record(string id, JObject json)
        {
            Id = id;
            JSON = json;
        }

        public string Id { get; }

        public JObject JSON { get; }
    }

    private void UpgradeDocumentAndSave(string documentId, IDbCommandExecutor commandExecutor, string tableName)
    {
        // Loads the single row for the Id and parses its JSON. First throws if no row comes back.
        var record = commandExecutor.Stream(SelectDocumentById(tableName), record => new Record((string)record["Id"], ((string) record[JsonColumnName]).ParseJson()), new Dictionary<string, object> { { "id", documentId } }).ToList().First();
        UpgradeDocument(record.JSON);
        // The JSON is serialised compactly without indentation, and both values are bound as
        // parameters rather than inlined.
        var (sql, parameters) = ($"UPDATE [dbo].[{tableName}] SET [{JsonColumnName}] = @json WHERE [Id] = @id", new Dictionary<string, object> { { "json", record.JSON.ToString(Formatting.None) }, { "id", record.Id } });
        commandExecutor.ExecuteNonQuery(sql, parameters);
    }
}
