/*
 * Adds a multi-valued EnvironmentIds scope to tenant variables, filled from each variable's single
 * EnvironmentId, on both upgrade paths. For export sets, every TenantVariable document gets an
 * EnvironmentIds JSON array and is saved back. For SQL, each row with a non-null EnvironmentId
 * gets a one-element JSON array string.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[UpgradeScript(4, 8, ReleasedVersion = "2026.3.41497")]
class Script0485AddScopeToTenantVariables : UpgradeScript
{        
    public override sealed void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var tenantVariables = exportSet.GetAll("TenantVariable");

        foreach (var tenantVariable in tenantVariables)
        {
            var json = tenantVariable.ParseJson();
            // A missing property gives null and a JSON null gives an empty string; UpgradeDocument
            // turns both into an empty array.
            var environmentId = json["EnvironmentId"]?.ToString();
            UpgradeDocument(json, environmentId);
            exportSet.SaveExportSetFile(tenantVariable.DocumentId, json.ToJsonString());
        }

        return;
    }

    protected static void UpgradeDocument(Newtonsoft.Json.Linq.JObject json, string? environmentId)
    {
        // Null, empty or whitespace ids give [], anything else a one-item array, e.g. env-a
        // becomes ["env-a"]; the old EnvironmentId property stays in the document.
        var environmentIds = string.IsNullOrWhiteSpace(environmentId)
            ? new Newtonsoft.Json.Linq.JArray()
            : new Newtonsoft.Json.Linq.JArray(environmentId);
        json["EnvironmentIds"] = environmentIds;
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // All rows are read into a list before any update runs against the same table; rows whose
        // EnvironmentId is NULL are not updated.
        var tenantVariables = commandExecutor.Stream(
                "SELECT [Id], [EnvironmentId] FROM [dbo].[TenantVariable] WHERE [EnvironmentId] IS NOT NULL",
                r => new Record(r.GetString(0), r.GetString(1)))
            .ToList();

        tenantVariables.ForEach(tenantVariable =>
            {
                commandExecutor.ExecuteNonQuery(
                    "UPDATE [dbo].[TenantVariable] SET [EnvironmentIds] = @environmentIds WHERE [Id] = @id",
                    new Dictionary<string, object>
                    {
                        ["environmentIds"] = $"[\"{tenantVariable.EnvironmentId}\"]",
                        ["id"] = tenantVariable.Id
                    });
            });

        return;
    }

    private record Record(string Id, string? EnvironmentId);
}
