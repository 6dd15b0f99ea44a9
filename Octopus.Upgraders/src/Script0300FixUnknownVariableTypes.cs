using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Rewrites any variable whose Type is outside the known list to "String", and fixes the letter
/// case of known types, in both the export set and the database.
/// </summary>
class Script0300FixUnknownVariableTypes : UpgradeScript
{
    const string TableName = "VariableSet";

    // We want to make sure that the variables in regular projects and library variable sets
    // do not use unknown variable types. We could treat all unknown types as string types,
    // but it simplifies things to treat all the exportable variable types as known types, and
    // convert unknown ones to string.
    readonly IReadOnlyCollection<string> typesThatWeKnowAbout = new[]
    {
        "String",
        "Sensitive",
        "Certificate",
        "WorkerPool",
        "AzureAccount",
        "AmazonWebServicesAccount",
        "GoogleCloudAccount"
    };

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Read
        var items = exportSet.GetAll(TableName)
            .ToList()
            .Select(c => new KeyValuePair<string, JObject>(c.DocumentId, c.ParseJson()))
            .ToList();

        // Each document is written back even when no variable changed.
        foreach (var (id, json) in items)
        {
            var variables = json["Variables"].Value<JArray>().Cast<JObject>().ToList();

            ReplaceUnknownVariableTypes(variables);

            // Write
            exportSet.SaveExportSetFile(id, json.ToJsonString());
        }
    }

    class Record
    {
        public Record(string id, JObject json)
        {
            Id = id;
            JSON = json;
        }

        public string Id { get; set; }
        public JObject JSON { get; }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The rows are read fully with ToList before any UPDATE runs, so writes never happen while
        // the reader is still open.
        commandExecutor.Stream(
                SelectSql(),
                (record) => new Record((string)record["Id"], ((string)record["JSON"]).ParseJson())
            ).ToList()
            .ForEach(record =>
            {
                UpgradeDocumentAndSave(record, commandExecutor, TableName);
            });
    }

    void UpgradeDocumentAndSave(Record record, IDbCommandExecutor commandExecutor, string tableName)
    {
        var variables = record.JSON["Variables"].Value<JArray>().Cast<JObject>().ToList();

        ReplaceUnknownVariableTypes(variables);

        // Rebuilds the Variables array from the edited objects so the changed types are kept in
        // the saved JSON.
        record.JSON["Variables"] = JToken.FromObject(variables);

        var (sql, parameters) = UpdateSql(record.Id, record.JSON.ToString(Formatting.None));

        commandExecutor.ExecuteNonQuery(sql, parameters);

        (string, IDictionary<string, object>) UpdateSql(string id, string json) =>
            ($"UPDATE [dbo].[{tableName}] SET [JSON] = @json WHERE [Id] = @id",
                new Dictionary<string, object>
                {
                    { "json", json },
                    { "id", id }
                });
    }

    /// <summary>
    /// DISTINCT is needed because CROSS APPLY returns one row per variable, and one set with
    /// several unknown types would otherwise be updated several times. The binary collation makes a
    /// known type in the wrong case, such as "string", count as unknown, so its case is fixed.
    /// Frozen sets are skipped.
    /// </summary>
    string SelectSql() =>
        $@"
                SELECT distinct [Id], [JSON]
                FROM [dbo].[{TableName}]
                CROSS APPLY OPENJSON ([JSON], '$.Variables') WITH (VariableType varchar(50) '$.Type')
                WHERE [IsFrozen] = 0
                AND VariableType COLLATE Latin1_General_Bin NOT IN ({$"'{string.Join("', '", typesThatWeKnowAbout)}'"})";

    void ReplaceUnknownVariableTypes(IEnumerable<JObject> variables)
    {
        foreach (var variable in variables)
        {
            var variableTypeString = variable["Type"].Value<string>();

            // We can't depend on 2023.1 yet, so we'll do this string compare here instead of Enum.TryParse.
            if (!typesThatWeKnowAbout.Contains(variableTypeString, StringComparer.OrdinalIgnoreCase))
            {
                // An unknown type falls back to String, so its value stays as plain text.
                variable["Type"] = "String";
            }
            else if (!typesThatWeKnowAbout.Contains(variableTypeString))
            {
                // Although ignoring the case for types.contains would have been enough,
                // we almost certainly want to correct them to be in the right case.
                variable["Type"] = typesThatWeKnowAbout.Single(t =>
                    string.Equals(t, variableTypeString, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
