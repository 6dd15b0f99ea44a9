/*
 * Renames the ProcessTemplate key to ProcessTemplateStep inside variable scopes of stored
 * VariableSet documents. UpgradeSql returns at once when ProcessTemplateVersion has no rows.
 * Otherwise it selects the ids of candidate rows, and UpgradeDocumentAndSave loads each document
 * by id, has UpgradeDocument edit the parsed JSON in place, and writes the result back. Export
 * sets are not changed.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0603RenameVariableSetJSONScopeField : UpgradeScript
{
    private string JsonColumnName => "JSON";

    /// <summary>
    /// Example: a variable with Scope {"ProcessTemplate":["x"]} ends with Scope
    /// {"ProcessTemplateStep":["x"]}. Documents without a Variables array, non-object entries,
    /// non-object scopes and scopes lacking the key are left as they are.
    /// </summary>
    private void UpgradeDocument(JObject json)
    {
        if (json["Variables"] is not JArray variables)
        {
            return;
        }

        foreach (var variable in variables.OfType<JObject>())
        {
            if (variable["Scope"] is not null)
            {
                if (variable["Scope"] is not JObject scope)
                {
                    continue;
                }

                // Key lookup is exact, so a scope that already holds ProcessTemplateStep is not
                // matched and an already converted document passes through unchanged.
                if (scope["ProcessTemplate"] is not null)
                {
                    var ptStep = scope["ProcessTemplate"] as JArray;

                    scope.Remove("ProcessTemplate");
                    scope["ProcessTemplateStep"] = ptStep;

                    variable["Scope"] = scope;
                }
            }
        }
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    private string TableName = "VariableSet";

    /// <summary>
    /// Candidate rows must be frozen, owned by a Deployment, last modified inside a fixed window,
    /// and contain the text ProcessTemplate anywhere in their JSON. That text also matches
    /// ProcessTemplateStep, which UpgradeDocument leaves alone.
    /// </summary>
    string SelectDocumentIds(string tableName) =>
        $"""
        SELECT [Id] FROM [dbo].[{tableName}] WHERE [IsFrozen] = 1 AND [OwnerType] = 'Deployment' AND [LastModified] BETWEEN '2025-09-05 02:00:00 +00:00' AND '2025-10-01 23:59:59 +00:00' AND [JSON] LIKE '%ProcessTemplate%'
        """;

    string SelectDocumentById(string tableName) =>
        $"""
        SELECT [Id], [{JsonColumnName}] FROM [dbo].[{tableName}] WHERE [Id] = @id
        """;

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // if we don't have a process template version then we don't have process templates
        var hasAnyProcessTemplateVersions = commandExecutor.ExecuteScalar<int>("SELECT COUNT(*) from [dbo].[ProcessTemplateVersion]");

        if (hasAnyProcessTemplateVersions == 0)
        {
            return;
        }

        // All ids are collected into a list before any document is read or written, so no update
        // runs while the id query is still being streamed.
        commandExecutor
            .Stream<string>(SelectDocumentIds(this.TableName), @record => (string)@record["Id"])
            .ToList()
            .ForEach(
                record =>
                {
                    UpgradeDocumentAndSave(record, commandExecutor, this.TableName);
                    return;
                });
    }

    private void UpgradeDocumentAndSave(string documentId, IDbCommandExecutor commandExecutor, string tableName)
    {
        // The id is bound as a parameter, and First throws if no row has this id.
        var res = commandExecutor
            .Stream(SelectDocumentById(this.TableName), @record => new Record((string)@record["Id"], ((string)@record[JsonColumnName]).ParseJson()),
                new Dictionary<string, object?>
                {
                    {"id", documentId}
                })
            .ToList()
            .First();

        UpgradeDocument(res.JSON);

        // The switch only destructures the tuple into the update text and its parameters.
        // Formatting.None writes the JSON without indentation.
        var (update, param) = (@id: res.Id, json: res.JSON.ToString(Newtonsoft.Json.Formatting.None)) switch
        {
            var (id, json) =>
                (
                    $"UPDATE [dbo].[{tableName}] SET [{JsonColumnName}] = @json WHERE [Id] = @id",
                    new Dictionary<string, object?>
                    {
                        {"json", json},
                        {"id", id}
                    } as IDictionary<string, object?>
                )
        };

        commandExecutor.ExecuteNonQuery(update, param);
    }

    /// <summary>
    /// Pairs a row id with its parsed JSON document.
    /// </summary>
    class Record(string id, JObject json)
    {
        public string Id { get; } = id;
        public JObject JSON { get; } = json;
    }
}
